// Stand-in for SQL Server Management Objects (SMO): a column's or parameter's type, mapped from
// PostgreSQL's type to the nearest SQL Server one.
using System.Collections.Generic;

namespace Microsoft.SqlServer.Management.Smo
{
	public enum SqlDataType
	{
		None, BigInt, Binary, Bit, Char, DateTime, Decimal, Float, Image, Int, Money, NChar, NVarChar, NVarCharMax,
		Numeric, SmallInt, Text, Timestamp, TinyInt, UniqueIdentifier, VarBinary, VarBinaryMax, VarChar, VarCharMax, Xml
	}

	public class DataType
	{
		public SqlDataType SqlDataType { get; set; }
		public int MaximumLength { get; set; }
		public int NumericPrecision { get; set; }
		public int NumericScale { get; set; }

		/// <summary>
		/// The PostgreSQL types that map to one SQL Server type whatever their length.
		/// </summary>
		private static readonly Dictionary<string, SqlDataType> Fixed = new Dictionary<string, SqlDataType>
		{
			{ "character", SqlDataType.NChar }, { "integer", SqlDataType.Int }, { "bigint", SqlDataType.BigInt },
			{ "smallint", SqlDataType.SmallInt }, { "boolean", SqlDataType.Bit }, { "numeric", SqlDataType.Decimal },
			{ "money", SqlDataType.Money }, { "uuid", SqlDataType.UniqueIdentifier }, { "bytea", SqlDataType.VarBinaryMax },
			{ "double precision", SqlDataType.Float }, { "text", SqlDataType.Text }, { "xml", SqlDataType.Xml }
		};

		/// <summary>
		/// Takes information_schema's data_type, character_maximum_length, numeric_precision and
		/// numeric_scale; a type with no SQL Server match gives None.
		/// </summary>
		internal static DataType FromPostgres(string dataType, object maximumLength, object precision, object scale)
		{
			DataType type = new DataType { MaximumLength = Catalog.ToInt(maximumLength, 0) };
			SqlDataType sqlDataType;
			if (dataType == "character varying")
			{
				type.SqlDataType = type.MaximumLength > 0 ? SqlDataType.NVarChar : SqlDataType.NVarCharMax;
			}
			else if (dataType.StartsWith("timestamp"))
			{
				type.SqlDataType = SqlDataType.DateTime;
			}
			else
			{
				type.SqlDataType = Fixed.TryGetValue(dataType, out sqlDataType) ? sqlDataType : SqlDataType.None;
			}
			if (type.SqlDataType == SqlDataType.Decimal)
			{
				type.NumericPrecision = Catalog.ToInt(precision, 18);
				type.NumericScale = Catalog.ToInt(scale, 0);
			}
			return type;
		}
	}
}

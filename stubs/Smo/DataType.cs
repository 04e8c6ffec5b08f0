// Stand-in for SQL Server Management Objects (SMO): a column's or parameter's type, mapped from
// PostgreSQL's type to the nearest SQL Server one.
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
		/// Takes information_schema's data_type, character_maximum_length, numeric_precision and
		/// numeric_scale; a type with no SQL Server match gives None.
		/// </summary>
		internal static DataType FromPostgres(string dataType, object maximumLength, object precision, object scale)
		{
			DataType type = new DataType { MaximumLength = Catalog.ToInt(maximumLength, 0) };
			switch (dataType)
			{
				case "character varying":
					type.SqlDataType = type.MaximumLength > 0 ? SqlDataType.NVarChar : SqlDataType.NVarCharMax;
					break;
				case "character":
					type.SqlDataType = SqlDataType.NChar;
					break;
				case "integer":
					type.SqlDataType = SqlDataType.Int;
					break;
				case "bigint":
					type.SqlDataType = SqlDataType.BigInt;
					break;
				case "smallint":
					type.SqlDataType = SqlDataType.SmallInt;
					break;
				case "boolean":
					type.SqlDataType = SqlDataType.Bit;
					break;
				case "numeric":
					type.SqlDataType = SqlDataType.Decimal;
					type.NumericPrecision = Catalog.ToInt(precision, 18);
					type.NumericScale = Catalog.ToInt(scale, 0);
					break;
				case "money":
					type.SqlDataType = SqlDataType.Money;
					break;
				case "uuid":
					type.SqlDataType = SqlDataType.UniqueIdentifier;
					break;
				case "bytea":
					type.SqlDataType = SqlDataType.VarBinaryMax;
					break;
				case "double precision":
					type.SqlDataType = SqlDataType.Float;
					break;
				case "text":
					type.SqlDataType = SqlDataType.Text;
					break;
				case "xml":
					type.SqlDataType = SqlDataType.Xml;
					break;
				default:
					type.SqlDataType = dataType.StartsWith("timestamp") ? SqlDataType.DateTime : SqlDataType.None;
					break;
			}
			return type;
		}
	}
}

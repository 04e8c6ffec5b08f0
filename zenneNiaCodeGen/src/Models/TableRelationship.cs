namespace zenneNia.CodeGen.Models
{
	/// <summary>
	/// One end of a foreign key as seen from TableName: the referencing end (the table holding the
	/// key) or the referenced end. DbmlUtil pairs the two ends by ForeignKeyName.
	/// </summary>
	public class TableRelationship
	{
		public bool IsReferencingTable { get; set; }
		public string ReferencedTable { get; set; }
		public string ReferencedTableSchema { get; set; }
		public string ReferencedColumn { get; set; }
		public string ReferencingTable { get; set; }
		public string ReferencingTableSchema { get; set; }
		public string ReferencingColumn { get; set; }
		public string ForeignKeyName { get; set; }
		public string TableName { get; set; }
		public bool Paired { get; set; }
	}
}

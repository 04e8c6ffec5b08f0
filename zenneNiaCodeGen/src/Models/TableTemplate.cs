namespace zenneNia.CodeGen.Models
{
	/// <summary>
	/// What Table.cst reads besides the entity: the solution's settings.
	/// </summary>
	public abstract class TableTemplate : BaseCodeTemplate
	{
		public ConfigData ConfigData { get; set; }
	}
}

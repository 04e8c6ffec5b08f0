namespace zenneNia.UI
{
	public enum DbManagerTabs
	{
		Tables,
		Views,
		Procs
	}

	public enum RemoveTablesTabs
	{
		Tables,
		Views,
		Procs
	}

	/// <summary>
	/// A generated view is a whole page (.aspx) or a partial view (.ascx).
	/// </summary>
	public enum ViewEnum
	{
		Page,
		Partial
	}
}

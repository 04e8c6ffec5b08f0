namespace zenneNia.CodeGen.T4
{
	/// <summary>
	/// One compiler error or warning of a template run.
	/// </summary>
	public class T4Error
	{
		public int Column { get; set; }
		public string Description { get; set; }
		public int Line { get; set; }
	}
}

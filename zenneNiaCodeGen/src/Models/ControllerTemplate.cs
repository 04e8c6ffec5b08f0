namespace zenneNia.CodeGen.Models
{
	/// <summary>
	/// What Controller.cst reads: the namespaces and classes the controller uses.
	/// </summary>
	public abstract class ControllerTemplate : BaseCodeTemplate
	{
		public string ModelNamespace { get; set; }
		public string ProceduresClass { get; set; }
		public string CommonNamespace { get; set; }
	}
}

using System.Collections.Generic;

namespace zenneNia.CodeGen.T4
{
	/// <summary>
	/// How a template run went: its outcome and the errors and warnings the engine reported.
	/// </summary>
	public class TemplateRunResult
	{
		public List<T4Error> Errors { get; set; }
		public List<T4Error> Warnings { get; set; }
		public RunResult Result { get; set; }
		public string TemplateFilePath { get; set; }
	}
}

/*
 * Code template model that adds a settable list of functions to what BaseCodeTemplate supplies.
 */
#region Using directives
using System.Collections.Generic;
#endregion

namespace zenneNia.CodeGen.Models.zenneNiaLinqToSqlGenerator
{
	public class ProcResultsTemplate : BaseCodeTemplate
	{
		private List<Function> _functions;
		
		public List<Function> Functions
		{
			get { return _functions; }
			set { _functions = value; }
		}
	}	
}

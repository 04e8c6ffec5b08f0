/*
 * Pairs one table with the Controller.cst template and, when the template is filled, copies the
 * table, the data context class name and three namespaces onto it. The constructor only stores
 * these values. PopulateTemplate runs the base population first, then sets the controller-specific
 * properties.
 */
using System;
using System.IO;


namespace zenneNia.CodeGen.Models.zenneNia
{
	public class Controller : CodeBlock
	{
		private Table Table { get; set; }
		private string DataContextClass { get; set; }
		
		private string _controllerNamespace = string.Empty;
		private string _modelNamespace = string.Empty;
		private string _commonNamespace = string.Empty;
		
		public Controller(Table table, string dataContextClass, string controllerNamespace, string modelNamespace, string commonNamespace)
			: base()
		{
			this.Table = table;
			this.TemplateFileName = Path.Combine(CodeBlock.TemplatePath, @"Controller.cst");
			this.DataContextClass = dataContextClass;

			_controllerNamespace = controllerNamespace;
			_modelNamespace = modelNamespace;
			_commonNamespace = commonNamespace;
		}

		public override void PopulateTemplate(BaseCodeTemplate template)
		{
			base.PopulateTemplate(template);

			ControllerTemplate controllerTempate = template as ControllerTemplate;

			if (controllerTempate != null)
			{
				controllerTempate.EntityBaseClass = "Controller";
				controllerTempate.Namespace = this._controllerNamespace;
				controllerTempate.EntityClass = this.Table.Type.Name;
				controllerTempate.Table = this.Table;
				controllerTempate.DataContextClass = this.DataContextClass;
				controllerTempate.ModelNamespace = this._modelNamespace;
				// Every occurrence of DataContext is replaced, so ShopDataContext becomes
				// ShopProcedures; a name without it passes through unchanged.
				controllerTempate.ProceduresClass = this.DataContextClass.Replace("DataContext", "Procedures");
				controllerTempate.CommonNamespace = this._commonNamespace;
			}
			else
			{
				// Reached when the template is null or of another type, after the base population
				// has already run.
				throw new Exception("Template is not of type ControllerTemplate.  Check the Controller.cst file to make sure it inherits from ControllerTemplate");
			}
		}
	}
}

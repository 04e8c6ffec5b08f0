/*
 * Builds a T4 view template for one table. The constructor picks the .tt file by name under the
 * template path and precomputes the view's base class text. AddTemplateProperties turns the stored
 * settings into field declarations for the generated template. Only the Index view differs: it
 * gets a paged list as its model type.
 */
using System;
using System.Text;
using System.IO;
using zenneNia.CodeGen.T4;

using System.Security.Cryptography;

namespace zenneNia.CodeGen.Models.zenneNia
{
	public class View : global::zenneNia.CodeGen.T4.T4Template
	{
		private string _dataContextClass { get; set; }

		private string _viewNamespace = string.Empty;
		private string _modelNamespace = string.Empty;
		private string _commonNamespace = string.Empty;
		private string _pageTitle = string.Empty;
		private StringBuilder _entityBaseClass = new StringBuilder();

		public View(string viewName, string templateName, string pageTitle, Table table, string dataContextClass, string viewNamespace,
			string modelNamespace, string commonNamespace)
			: base(table)
		{
			/**
			 * templateName is the name of the file without the extension. We could have tacked on a parameter like extension =
			 * or somehting but this will work, 99% of the time.
			 */
			this.TemplateFileName = Path.Combine(this.TemplatePath, templateName + @".tt");
			this._dataContextClass = dataContextClass;

			_viewNamespace = viewNamespace;
			_modelNamespace = modelNamespace;
			_commonNamespace = commonNamespace;
			_pageTitle = pageTitle;
			// For viewName Index, model namespace App.Models and type Customer this yields
			// System.Web.Mvc.ViewPage<IPagedList<App.Models.Customer>>; any other name gives
			// System.Web.Mvc.ViewPage<App.Models.Customer>. The match is case-sensitive.
			_entityBaseClass.Append("System.Web.Mvc.ViewPage<");
			if (viewName == "Index")
			{
				_entityBaseClass.Append("IPagedList<");
			}
			_entityBaseClass.Append(_modelNamespace).Append(".").Append(this.Table.Type.Name);
			if (viewName == "Index")
			{
				_entityBaseClass.Append(">");
			}
			_entityBaseClass.Append(">");
		}

		protected override string AddTemplateProperties()
		{
			// Each stored value is inserted as-is between double quotes as the initializer of a
			// public string field, and the StringBuilder is converted to text by the
			// concatenation.
			return @"
	public string EntityBaseClass = """ + this._entityBaseClass + @""";
	public string Namespace = """ + this._viewNamespace + @""";
	public string EntityClass = """ + this.Table.Type.Name + @""";
	public string DataContextClass = """ + this._dataContextClass + @""";
	public string ModelNamespace = """ + this._modelNamespace + @""";
	public string CommonNamespace = """ + this._commonNamespace + @""";
	public string PageTitle = """ + this._pageTitle + @""";";
		}
	}
}

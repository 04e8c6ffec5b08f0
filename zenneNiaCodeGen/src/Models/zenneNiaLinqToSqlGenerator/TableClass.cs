/*
 * Pairs one table and its configuration data with the Table.cst template. PopulateTemplate runs
 * the base population, then sets the LinqEntityBase base class, an empty namespace, the table's
 * type name and the stored values, or throws if the template is not a TableTemplate.
 */
using System;
using System.IO;


namespace zenneNia.CodeGen.Models.zenneNiaLinqToSqlGenerator
{
	public class TableClass : CodeBlock
	{
		private Table Table { get; set; }
		private string DataContextClass { get; set; }
		private ConfigData ConfigData { get; set; }

		public TableClass(Table table, string dataContextClass, ConfigData configData)
			: base()
		{
			this.Table = table;
			this.ConfigData = configData;
			this.TemplateFileName = Path.Combine(CodeBlock.TemplatePath, @"Table.cst");
			this.DataContextClass = dataContextClass;
		}

		public override void PopulateTemplate(BaseCodeTemplate template)
		{
			base.PopulateTemplate(template);

			TableTemplate tableTempate = template as TableTemplate;

			if (tableTempate != null)
			{
				tableTempate.EntityBaseClass = "LinqEntityBase";
				// An empty namespace is always set here; no namespace is passed in.
				tableTempate.Namespace = "";
				tableTempate.EntityClass = this.Table.Type.Name;
				tableTempate.Table = this.Table;
				tableTempate.DataContextClass = this.DataContextClass;
				tableTempate.ConfigData = this.ConfigData;
			}
			else
			{
				throw new Exception("Template is not of type TableTemplate.  Check the Table.cst file to make sure it inherits from TableTemplate");
			}
		}
	}
}

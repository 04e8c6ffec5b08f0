using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using zenneNia.CodeGen.Models;
using Microsoft.VisualStudio.TextTemplating;
using Microsoft.Win32;
using System.Reflection;

namespace zenneNia.CodeGen.T4
{
	public class T4Template
	{
        private string _templatePath = string.Empty;
        public string TemplatePath
        {
            get
            {
                if (string.IsNullOrEmpty(_templatePath))
                {
                    _templatePath = (Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\zenneNia", "TemplatePath", "") ?? "").ToString();
                    if (string.IsNullOrEmpty(_templatePath)) { throw new Exception(@"TemplatePath not found or is null in registry: HKEY_LOCAL_MACHINE\Software\zenneNia\TemplatePath"); };
                }
                return _templatePath;
            }
            set
            {
                _templatePath = value;
            }
        }

        public string TemplateFileName { get; set; }

        protected Table Table { get; set; }

        public T4Template(Table table)
        {
			Table = table;
        }

		public string Render( out TemplateRunResult result )
		{
			string retVal = string.Empty;
			string templateContents = string.Empty;
			string templ = Path.Combine(TemplatePath, TemplateFileName);

			if (File.Exists(templ))
			{
				using (StreamReader sr = File.OpenText(templ))
				{
					templateContents = sr.ReadToEnd();
				}
			}
			else
			{
				throw new Exception(string.Format("RunTemplate failed - templateFilePath: \"{0}\" does not exist", templ ));
			}

			//If a template has template properties, we want to add them to the template, so we can pass a Class into the template and use those properties.
			templateContents += AddAllTemplateProperties();

			//Create the T4 template engine
			ITextTemplatingEngine engine = new Microsoft.VisualStudio.TextTemplating.Engine();

			//Create my Host that will pass in the Class to the template. This allows us to access properties on the Class via `Table.PropertyName`. 
			TextTemplateHost host = CreateTextTemplateHost( Table );

			//We need to pass this property to the host so that we can get the relative path of web.config appSettings values. 
			host.TemplateFile = templ;

			//Process the template through the engine and the host to ge its results
			retVal = engine.ProcessTemplate( templateContents, host);

			result = CreateEmptyResult(templ);
			CollectErrorsAndWarningIntoTheResult( host, result );
			if ( !host.Errors.HasErrors && !host.Errors.HasWarnings )
			{
				result.Result = RunResult.Success;
			}


			return retVal;
		}

		private TextTemplateHost CreateTextTemplateHost( Table table )
		{
			return new TextTemplateHost
			{
				Table = table, 
				AssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
			};
		}
	
		private TemplateRunResult CreateEmptyResult( string templateFilePath )
		{
			return new TemplateRunResult
			{
				Errors = new List<T4Error>(), 
				Warnings = new List<T4Error>(),
				Result = RunResult.NotRun,
				TemplateFilePath = templateFilePath
			};
		}
	
		private void CollectErrorsAndWarningIntoTheResult( TextTemplateHost host, TemplateRunResult result )
		{
			if ( host.Errors.HasWarnings )
			{
				result.Result = RunResult.Warning;
				foreach ( CompilerError error in host.Errors )
				{
					if ( error.IsWarning )
					result.Warnings.Add( new T4Error
					{
						Column = error.Column, 
						Description = error.ErrorText, 
						Line = error.Line
					} );
				}
			}
			if ( host.Errors.HasErrors )
			{
				result.Result = RunResult.Error;
				foreach ( CompilerError error in host.Errors )
				{
					if ( !error.IsWarning )
						result.Errors.Add( new T4Error
						{
							Column = error.Column, 
							Description = error.ErrorText, 
							Line = error.Line
						} );
				}
			}
		}

		#region TemplateProperty methods

		protected virtual string AddTemplateProperties()
		{
			return string.Empty;
		}
		
		protected string AddAllTemplateProperties()
		{
			string propertyText =

@"
<#+" +
AddCoreTemplateProperties() +
AddTemplateProperties() + @"
#>";

			return propertyText;
		}

		public static string AddCoreTemplateProperties()
		{
			
			return @"
	public zenneNia.CodeGen.Models.Table Table = ((ITemplateContext)System.AppDomain.CurrentDomain.GetData(""host"")).Table;";
		}
		#endregion


	}
}

/*
 * Runs a T4 text template through the Visual Studio text templating service. The constructor
 * stores the template path, and Generate reads that file's text and passes both the path and the
 * text to the host's ITextTemplating service, returning its output.
 */
extern alias VSInterfaces;
namespace zenneNia.CodeGen.Models
{
    using System;
    using System.IO;
    using System.Collections.Generic;

    using Microsoft.VisualStudio.TextTemplating.VSHost;
    using VSInterfaces::Microsoft.VisualStudio.TextTemplating.VSHost;
    using Microsoft.VisualStudio.Shell;

    // ReSharper disable SuggestUseVarKeywordEvident

    public class T4Template
    {
        #region Attributes

        public string TemplateFilePath
        {
            get { return _templateFilePath; }
        }
        private string _templateFilePath = string.Empty;

        #endregion Attributes

        #region Constructor

        public T4Template(string templateFilePath)
        {
            _templateFilePath = templateFilePath;

        }
        #endregion Constructor

        public string Generate(Dictionary<string, string> parameters)
        {
            string gen = "";
            string content = string.Empty;

            // If the file is missing, content stays empty and the service is still called with
            // empty template text.
            if (File.Exists(TemplateFilePath))
            {
                using (StreamReader s = File.OpenText(TemplateFilePath))
                {
                    content = s.ReadToEnd();
                }
            }

            try
            {
                // The service is looked up on each call from the Visual Studio global service
                // provider, so this needs a running host with STextTemplating registered.
                ITextTemplating textTemplating = (ITextTemplating)Package.GetGlobalService(typeof(STextTemplating));
                gen = textTemplating.ProcessTemplate(TemplateFilePath, content, null, null);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return gen;
        }
    }
}

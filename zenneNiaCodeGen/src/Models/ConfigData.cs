/*
 * Reads the zenneNia.config XML settings file, which sits beside a solution file, as soon as a
 * ConfigData is constructed.
 */
namespace zenneNia.CodeGen.Models
{
    using System;
    using System.Xml.Linq;

    public class ConfigData
    {
        public ConfigData(string configFilePath)
        {
            LoadConfigDataFromXml(configFilePath);
        }

        /// <summary>
        /// The settings file zenneNia.config sits beside the solution file.
        /// </summary>
        public static string GetConfigFilePath(string solutionFileName)
        {
            // For a solution at src/App.sln this gives src/zenneNia.config.
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(solutionFileName), "zenneNia.config");
        }

        public void LoadConfigDataFromXml(string configFilePath)
        {
            XElement xElement = XElement.Load(configFilePath);

            // The string casts yield null when the root lacks the TestAttribute attribute or the
            // TestElement child.
            ZenneNiaConfig zenneNiaConfig = new ZenneNiaConfig
            {
                TestAttribute = (string)xElement.Attribute("TestAttribute"),
                TestElement = (string)xElement.Element("TestElement")
            };
        }
    }
}

/*
 * Static lookups over the solution's projects, plus adding a templated file to the project it
 * names. Projects are searched in the order the solution lists them and the first match wins.
 */
using zenneNia.CodeGen.Models;
using EnvDTE80;
using EnvDTE;

namespace zenneNia.Util
{
    /// <summary>
    /// Utility class for working with Visual Studio Solutions, Project and ProjectItems.
    /// This class also has helper methods to find projects in the solution.
    /// </summary>
    internal sealed class SolutionUtil
    {
        public static void AddTemplatedFile(DTE2 application, ITemplatedFile templatedFile)
        {
            // If no project has that name, null is passed on to ProjectUtil.AddFromFile.
            Project project = GetProjectByName(application.Solution.Projects, templatedFile.ProjectName);
            ProjectUtil.AddFromFile(project, templatedFile.RelativeDestinationFolder, templatedFile.FullDestinationFilePath);
        }

        public static Project GetWebProject(DTE2 application)
        {
            Project webProject = null;

            // Returns null when no project qualifies as a web project.
            foreach (Project p in application.Solution.Projects)
            {
                if (AddInUtil.IsWebProject(p))
                {
                    webProject = p;
                    break;
                }
            }

            return webProject;
        }

        public static Project GetProjectByName(Projects projects, string projectName)
        {
            Project project = null;

            foreach (Project p in projects)
            {
                // Exact, case-sensitive comparison; returns null when no name matches.
                if (p.Name == projectName)
                {
                    project = p;
                    break;
                }
            }

            return project;
        }
    }
}

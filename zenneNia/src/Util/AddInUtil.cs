using EnvDTE;
using EnvDTE80;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using VSLangProj;
using zenneNia.CodeGen.Util;
using zenneNia.CodeGen.Models;
using System.Reflection;
using System.IO;

namespace zenneNia.Util{
    /// <summary>
    /// Static helpers over the EnvDTE automation model; none keep state, so each call reads the
    /// live solution, project or selection again.
    /// </summary>
    public class AddInUtil{
        /// <summary>
        /// Web projects return their folder with a trailing backslash, others the project file
        /// path, so stripping the last segment gives the project folder either way.
        /// </summary>
        public static string GetProjectFilePath(Project project){
            if (IsWebProject(project)){
                return project.Properties.Item("FullPath").Value.ToString() + Path.DirectorySeparatorChar;
            } else {
                return project.FullName;
            }
        }

        public static string GetSolutionFilePath(Solution solution){
            return solution.FullName;        
        }

        /// <summary>
        /// Example: project folder c:\work\App and file c:\work\App\Models\Customer.cs give
        /// "App.Models"; a file in the project root gives just the project name.
        /// </summary>
        public static string GetNamespaceFromFilePath(Project project, string filePath){
            //in the case of a web project, ex. - the filePath for Generated.cs would be -
            //c:\PersonalProjects_2008\zenneNiaWebTests\Models\Generated.cs;
            //this sucks because in our output we wnat - zenneNiaWebTests.Models;
            //so strip out everything before "zenneNiaWebTests" (ProjectName is the folder in that context)

            //in context of a project of different type, ex. - the filePath for Customer.cs would be -
            //c:\PersonalProjects_2008\zenneNiaTests\test1\Customers.cs;
            //this sucks because in our output we wnat - zenneNiaTests.Customers;
            //so strip out everything before "zenneNiaTests" (ProjectName is the folder in that context)
            //and strip everything at and after the last "\";

            //get the project folder path, as above, this could be different based on the type
            //of project and its properties
            string projPath = AddInUtil.GetProjectFilePath(project);

            //we need only the folder name, strip off the filename
            string rootFolder = CodeGen.Util.FileUtil.GetFolderPath(projPath);

            //strip all stuff before that root folder in the filePath
            filePath = filePath.Replace(rootFolder, string.Empty);

            // After stripping the root, the remainder starts with a backslash, so turning
            // backslashes into dots yields the leading dot that joins onto the project name.
            // Throws if no backslash remains.
            string finalFolder = filePath.Substring(0, filePath.LastIndexOf(Path.DirectorySeparatorChar));
            finalFolder = finalFolder.Replace(Path.DirectorySeparatorChar, '.');

            // Uses the project's display name rather than its folder name, so the two must match
            // for the namespace to follow the folders.
            return project.Name + finalFolder;
        }

        /// <summary>
        /// Example: project folder c:\work\App and file c:\work\App\Models\Customer.cs give
        /// "Models"; a file in the project root gives an empty string.
        /// </summary>
        public static string GetRelativeFolderPath(Project project, string filePath){
            string result = string.Empty;

            //get the project folder path, as above, this could be different based on the type
            //of project and its properties
            string projPath = AddInUtil.GetProjectFilePath(project);

            //we need only the folder name, strip off the filename
            string rootFolder = CodeGen.Util.FileUtil.GetFolderPath(projPath);

            //strip all stuff before that root folder in the filePath
            filePath = filePath.Replace(rootFolder, string.Empty);

            // Replace strips every occurrence of the root text, not only the prefix, so a root
            // repeated deeper in the path also disappears.
            result = filePath.Substring(0, filePath.LastIndexOf(Path.DirectorySeparatorChar));
            if (result.StartsWith(Path.DirectorySeparatorChar.ToString())){
                result = result.Substring(1);                
            }

            return result;
        }

        /// <summary>
        /// Accepts a Solution, Project or ProjectItem from the selection; any other type throws
        /// rather than returning an empty path.
        /// </summary>
        public static string GetFilePath(object o){
            string result = string.Empty;

            if (o is EnvDTE.Solution) {
                EnvDTE.Solution s = (EnvDTE.Solution)o;
                result = s.FullName;
            }else if (o is EnvDTE.Project) {
                EnvDTE.Project p = (EnvDTE.Project)o;
                if (IsWebProject(p)){
                    result = p.Properties.Item("FullPath").Value.ToString() + Path.DirectorySeparatorChar;
                } else {
                    result = p.FullName;
                }
            } else if (o is ProjectItem) {
                ProjectItem pItem = (ProjectItem)o;

                //if projectItem is something like "App_Code", it can
                //have a subproject that we want for path purposes
                if (pItem.SubProject != null){
                    // Recurses so a folder item that wraps a subproject resolves through the
                    // project branch, picking up the web trailing-backslash form.
                    result = AddInUtil.GetFilePath(pItem.SubProject);
                }else{
                    result = pItem.get_FileNames(0);
                }
            }else{
                throw new System.NullReferenceException("Full path not found for the selected item");
            }

            return result;
        }

        /// <summary>
        /// Returns null for anything that is neither a project nor a project item, including a
        /// solution.
        /// </summary>
        public static EnvDTE.Project GetContiningProject(object o){
            EnvDTE.Project p = null;
            if (o is EnvDTE.Project){
                p = (EnvDTE.Project)o;
            }else if (o is EnvDTE.ProjectItem){
                EnvDTE.ProjectItem pi = (EnvDTE.ProjectItem)o;
                p = pi.ContainingProject;
            }
            return p; 
        }

        public static EnvDTE.Project GetSelectedProject(EnvDTE80.DTE2 app) {
            UIHierarchy solutionExplorer = app.ToolWindows.SolutionExplorer;
            // Takes only the first selected node; throws when nothing is selected in Solution
            // Explorer.
            UIHierarchyItem selectedItem = (UIHierarchyItem)((object[])solutionExplorer.SelectedItems)[0];
            // The as-cast gives null when the first selected node is not a project.
            Project selectedProject = selectedItem.Object as Project;
            return selectedProject;
        }

        public static EnvDTE.Solution GetSelectedSolution(EnvDTE80.DTE2 app) {
            UIHierarchy solutionExplorer = app.ToolWindows.SolutionExplorer;
            UIHierarchyItem selectedItem = (UIHierarchyItem)((object[])solutionExplorer.SelectedItems)[0];
            // The as-cast gives null when the first selected node is not the solution.
            Solution selectedSolution = selectedItem.Object as Solution;
            return selectedSolution;
        }

        public static void CheckFileOutOfSourceControl(EnvDTE80.DTE2 dte, string filePath){
            // Checks out only files that are under source control and not already checked out, so
            // repeated calls are harmless.
            if (dte.SourceControl.IsItemUnderSCC(filePath) && !dte.SourceControl.IsItemCheckedOut(filePath)){
                dte.SourceControl.CheckOutItem(filePath);
            }
        }

        /// <summary>
        /// Searches top-level items and one folder level below them; deeper folders are not
        /// visited.
        /// </summary>
        public static List<DbmlData> GetAllDBMLsInSolution(EnvDTE80.DTE2 dte){
            List<DbmlData> result = new List<DbmlData>();

            foreach (Project project in dte.Solution.Projects){
                foreach (ProjectItem pItem in project.ProjectItems){
                    if (System.IO.Path.GetExtension(pItem.Name) == ".dbml"){
                        result.Add(new DbmlData(pItem.get_FileNames(0), project.Name));
                    }

                    //check for subfolders
                    AddInUtil.GetAllDBMLsInProjectItem(dte, result, pItem, project.Name);
                }
            }

            return result;
        }

        /// <summary>
        /// Adds to the caller's list and looks only at direct children of the given item, without
        /// recursing further.
        /// </summary>
        public static void GetAllDBMLsInProjectItem(EnvDTE80.DTE2 dte, List<DbmlData> dbmls, ProjectItem parentProjectItem, string projectName) {
            if (parentProjectItem.ProjectItems != null){
                foreach (ProjectItem pItem in parentProjectItem.ProjectItems){
                    if (System.IO.Path.GetExtension(pItem.Name) == ".dbml"){
                        dbmls.Add(new DbmlData(pItem.get_FileNames(0), projectName));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first item whose primary file path matches exactly, case included, or null;
        /// only one folder level below the top is searched.
        /// </summary>
        public static ProjectItem GetProjectItemByFilePath(EnvDTE80.DTE2 dte, string filePath){
            ProjectItem result = null;

            foreach (Project project in dte.Solution.Projects){
                foreach (ProjectItem pItem in project.ProjectItems) {

                    //if we test for the Filenames property on a vsmdi,
                    //we get a COMException - Error reading the DataModel Schema.  
                    bool shouldCheckForSubitems = false;
                    // A failure reading one item's file name is logged and the item skipped, so
                    // the search continues with its siblings.
                    try{
                        // Skipped items never set shouldCheckForSubitems, so their children are
                        // not searched either.
                        if (!pItem.Name.EndsWith(".vsmdi")){
                            if (pItem.get_FileNames(0) == filePath){
                                result = pItem;
                                break;
                            } else {
                                shouldCheckForSubitems = true;
                            }
                        }
                    }catch (Exception ex){
                        CodeGen.Util.LogUtil.EventLogMessage("get_Filenames(0) failed for projectItem - " + pItem.Name, ex, ex.StackTrace);
                    }

                    if (shouldCheckForSubitems) {
                        //check for subfolders
                        result = AddInUtil.GetProjectItemByFilePathRecursive(dte, filePath, pItem);
                        if (result != null){
                            break;
                        }
                    }
                }

                if (result != null) {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Looks only at direct children; any failure is rethrown with the parent's name for
        /// context.
        /// </summary>
        public static ProjectItem GetProjectItemByFilePathRecursive(EnvDTE80.DTE2 dte, string filePath, ProjectItem parentProjectItem) {
            ProjectItem result = null;
            try{
                foreach (ProjectItem pItem in parentProjectItem.ProjectItems) {
                    if (pItem.get_FileNames(0) == filePath){
                        result = pItem;
                        break;
                    }
                }
            }catch(Exception ex){
                throw new Exception(string.Format("parentProjectItem.Name was - {0}, parentProjectItem.ProjectItems was - {1}", 
                    parentProjectItem.Name, 
                    parentProjectItem.ProjectItems), ex);
            }

            return result;
        }

        public static void RunCustomToolOnProjectItem(ProjectItem projectItem){
            if (projectItem != null){
                ((VSProjectItem)projectItem.Object).RunCustomTool();
            }
        }

        public static void SetCustomToolOnProjectItem(ProjectItem projectItem){
            if (projectItem != null){
                // The generator named here must be registered with the environment for
                // RunCustomTool to produce output.
                projectItem.Properties.Item("CustomTool").Value = "zenneNiaLinqToSqlGenerator";
            }
        }

        /// <summary>
        /// Does nothing when the class file is already in the project, so existing generated or
        /// edited classes are never overwritten.
        /// </summary>
        public static void AddClassFromSimpleTemplate(string className, string templateFile, Dictionary<string, string> substitutions, Project modelProject, string relativeModelFolder, string fullFolderPath, Assembly assembly){
            if (!ProjectUtil.FileExistsInProject(modelProject, relativeModelFolder, className + ".cs")){
                //transform the existing t4 template, if there is one
                string fileContent = TemplateUtil.TransformSimpleTemplateToString("zenneNia.Templates", templateFile, substitutions, assembly);

                //add that as our sub hander file to our project
                string fullFilePath = System.IO.Path.Combine(fullFolderPath, className + ".cs");

                // The file must exist on disk before it can be added to the project, hence this
                // order.
                FileUtil.CreateFileFromString(fullFilePath, fileContent);
                ProjectUtil.AddFromFile(modelProject, relativeModelFolder, fullFilePath);
            }
        }

        public static void AddFileFromString(string filename, string fileContent, string fullFolderPath, Project project, string relativeFolder) {
            //add that string as a file to our project
            string fullFilePath = System.IO.Path.Combine(fullFolderPath, filename);

            FileUtil.CreateFileFromString(fullFilePath, fileContent);
            ProjectUtil.AddFromFile(project, relativeFolder, fullFilePath);
        }

        /// <summary>
        /// A project counts as web when it exposes an OpenedURL property under either name.
        /// </summary>
        public static bool IsWebProject(Project project){
            //if this project has a "OpenedURL" property, it's a web project
            if (project.Properties != null){
                StringCollection col = new StringCollection();
                foreach (Property prop in project.Properties){
                    col.Add(prop.Name);
                }

                foreach (Property prop in project.Properties){
                    if (prop.Name == "OpenedURL" || prop.Name == "WebApplication.OpenedURL"){
                        return true;
                    }
                }
            }
            return false;
        }

        //http://www.codeproject.com/cs/design/autoadd_references_withmsvs_addin.asp
        public static void AddAssemblyReferences(Project project, List<string> references){
            // project.Object may not be a VSProject; such projects are left untouched.
            VSProject vsProject = null;
            
            //for unknown reasons, IIS websites throw an exception here, and so here is an attempt to protect against it
            try{
                vsProject = (VSProject)project.Object;
            }catch{
                return;
            }
            
            // Each reference is tried in order: already present, registry assembly folders, then
            // beside existing references; the first success ends the search for that name.
            bool hasReference = false;
            if (vsProject != null){
                foreach (string reference in references){
                    //look for the reference in the project already
                    hasReference = HasReference(vsProject.References, reference);

                    //Reference in project references (from registry) collection
                    if (!hasReference){
                        hasReference = AddInUtil.AddReferenceFromRegistry(vsProject.References, reference);
                    }

                    //Reference in whole solution
                    if (!hasReference){
                        hasReference = AddInUtil.AddReference(vsProject.References, reference);
                    }                    
                }
            }
        }

        public static void AddAssemblyReferenceFromSpecificPath(Project project, string reference, string path) {
            VSProject vsProject = null;

            //for unknown reasons, IIS websites throw an exception here, and so here is an attempt to protect against it
            try {
                vsProject = (VSProject)project.Object;
            } catch {
                return;
            }

            bool hasReference = false;
            if (vsProject != null) {
                //look for the reference in the project already
                hasReference = HasReference(vsProject.References, reference);
 
                //try to get it from a path
                if (!hasReference){
                    hasReference = AddInUtil.AddReferenceFromSpecificPath(vsProject.References, reference, path);
                }
            }
        }

        public static void AddProjectReference(Project destinationProject, Project sourceProject){
            VSProject vsProject = null;

            //for unknown reasons, IIS websites throw an exception here, and so here is an attempt to protect against it
            try{
                vsProject = (VSProject)destinationProject.Object;
            }catch{
                return;
            }
            
            bool hasReference = false;
            // Skips self-references, which a project cannot hold.
            if (vsProject != null && destinationProject != sourceProject){
                //look for the reference in the project already
                hasReference = AddInUtil.HasReference(vsProject.References, sourceProject);

                if (!hasReference){
                    vsProject.References.AddProject(sourceProject);
                }
            }
        }

        /// <summary>
        /// Matches by name ignoring case. A reference that throws while being read is skipped.
        /// </summary>
        private static bool HasReference(References references, string referenceName){
            bool result = false;
            foreach (Reference reference in references){
                try {
                    if (string.Compare(reference.Name, referenceName, true) == 0){
                        result = true;
                        break;
                    }
                } catch(Exception) {
                    result = false;
                    continue;
                }
            }
            return result;
        }

        /// <summary>
        /// Matches by project name ignoring case, so an assembly reference with the same name
        /// counts as present.
        /// </summary>
        private static bool HasReference(References references, Project sourceProject) {
            bool result = false;
            foreach (Reference reference in references) {
                try {
                    if (string.Compare(reference.Name, sourceProject.Name, true) == 0) {
                        result = true;
                        break;
                    }
                } catch (Exception) {
                    result = false;
                    continue;
                }
            }
            return result;
        }

        /// <summary>
        /// Search order: the ASP.NET path, machine framework folders, machine Visual Studio
        /// versions, user framework folders, user Visual Studio versions, then the ASP.NET MVC
        /// path; the first hit wins.
        /// </summary>
        private static bool AddReferenceFromRegistry(References references, string referenceName) {
            bool result = false;
            RegistryKey registry = null;

            //Asp.Net
            if (!result){
                string aspNetInstallPath = Convert.ToString(Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\ASP.NET\2.0.50727.0", "Path", string.Empty));
                if (!string.IsNullOrEmpty(aspNetInstallPath)){
                    result = AddInUtil.AddReferenceFromSpecificPath(references, referenceName, aspNetInstallPath);
                }
            }

            //.NET framework
            registry = Registry.LocalMachine;
            if (!result) result = AddReferenceFromRegistry(references, referenceName, registry, "SOFTWARE\\Microsoft\\.NETFramework\\AssemblyFolders");

            //Visual Studio, all versions
            if (!result) {
                // Reassigns registry to the VisualStudio subkey, which is then passed as the base,
                // so keys are read as <version>\AssemblyFolders beneath it.
                registry = registry.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio");
                string[] subKeyNames = registry.GetSubKeyNames();
                for (int i = 0; i < subKeyNames.Length; i++) {
                    if (!result) result = AddReferenceFromRegistry(references, referenceName, registry, subKeyNames[i] + "\\AssemblyFolders");
                }
                registry.Close();
            }

            //.NET framework
            registry = Registry.CurrentUser;
            if (!result) result = AddReferenceFromRegistry(references, referenceName, registry, "SOFTWARE\\Microsoft\\.NETFramework\\AssemblyFolders");

            //Visual Studio, all versions
            if (!result) {
                // Throws if the current user has no VisualStudio key, since OpenSubKey then
                // returns null.
                registry = registry.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio");
                string[] subKeyNames = registry.GetSubKeyNames();
                for (int i = 0; i < subKeyNames.Length; i++) {
                    if (!result) result = AddReferenceFromRegistry(references, referenceName, registry, subKeyNames[i] + "\\AssemblyFolders");
                }
                registry.Close();
            }

            //Asp.Net MVC
            if (!result){
                string mvcInstallPath = Convert.ToString(Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\ASP.NET\ASP.NET MVC 1.0", "InstallPath", string.Empty));
                if (!string.IsNullOrEmpty(mvcInstallPath)){
                    mvcInstallPath = System.IO.Path.Combine(mvcInstallPath, "Assemblies");
                    result = AddInUtil.AddReferenceFromSpecificPath(references, referenceName, mvcInstallPath);
                }
            }

            return result;
        }

        /// <summary>
        /// Each subkey's default value is a folder; the file name is appended directly, so the
        /// folder needs its own trailing backslash.
        /// </summary>
        private static bool AddReferenceFromRegistry(References references, string referenceName, RegistryKey source, string keyName) {
            bool result = false;

            // Open the 'AssemblyFolders' key
            if (source != null) {
                RegistryKey subSource = source.OpenSubKey(keyName);

                // We found the 'AssemblyFolders' key
                if (subSource != null) {
                    string[] subKeyNames = subSource.GetSubKeyNames();

                    // Does 'AssemblyFolders' have sub-keys ?
                    if (subKeyNames != null) {
                        for (int i = 0; i < subKeyNames.Length; i++) {
                            // Open a sub key
                            RegistryKey subKey = subSource.OpenSubKey(subKeyNames[i]);

                            // Read the path
                            string path = (string)subKey.GetValue("", "");
                            subKey.Close();

                            // Do the assembly exist in the path ?
                            if ((path != "") &&
                                 File.Exists(path + referenceName + ".dll")) {
                                //Add reference
                                references.Add(path + referenceName + ".dll");

                                result = true;
                                break;
                            }
                        }
                    }
                    subSource.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Guesses a location by swapping the existing reference's name for the wanted one in its
        /// path, e.g. C:\lib\A.dll with A becoming B gives C:\lib\B.dll.
        /// </summary>
        private static bool AddReference(References references, string referenceName) {
            bool result = false;

            foreach (Reference currentReference in references) {
                try {
                    string path = currentReference.Path;
                    // Every occurrence of the name in the path is replaced, including ones inside
                    // folder names.
                    path = path.Replace(currentReference.Name, referenceName);

                    // Do the assembly exist in the path ?
                    if (File.Exists(path)) {
                        //Add reference
                        references.Add(path);
                        result = true;
                        break;
                    }
                }catch{
                    //just move on to the next one
                }
            }

            return result;
        }

        /// <summary>
        /// Any failure while adding is swallowed and reported as false.
        /// </summary>
        private static bool AddReferenceFromSpecificPath(References references, string referenceName, string path) {
            bool result = false;            

            string fullPath = System.IO.Path.Combine(path, referenceName + ".dll");

            try {
                // Does the assembly exist in the path ?
                if (File.Exists(fullPath)) {
                    //Add reference
                    references.Add(fullPath);
                    result = true;
                }
            } catch {
            }

            return result;
        }
    }
}

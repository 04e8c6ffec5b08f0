/*
 * Holds settable static string fields, each naming a zip file for one kind of project, from
 * console and web apps to Windows services.
 */
namespace zenneNia.Util{
    public struct ProjectType {
        public static string ConsoleApplication = "ConsoleApplication.zip";
        public static string WebApplication = "WebApplication.zip";
        public static string WebService = "WebService.zip";
        public static string ClassLibrary = "ClassLibrary.zip";
        public static string EmptyProject = "EmptyProject.zip";
        public static string WindowsApplication = "WindowsApplication.zip";
        public static string WindowsService = "WindowsService.zip";
    }
}

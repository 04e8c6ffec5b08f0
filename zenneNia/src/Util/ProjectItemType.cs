/*
 * Holds settable static string fields, each naming a zip file for one kind of web page, config,
 * global file, class or interface item.
 */
namespace zenneNia.Util{
    public struct ProjectItemType {
        public static string WebClass = "WebClass.zip";
        public static string WebForm = "WebForm.zip";
        public static string WebuserControl = "WebuserControl.zip";
        public static string WebHtmlPage = "WebHtmlPage.zip";
        public static string WebConfig = "WebConfig.zip";
        public static string GlobalAsax = "GlobalAsax.zip";
        public static string Class = "Class.zip";
        public static string Interface = "Interface.zip";
    }
}

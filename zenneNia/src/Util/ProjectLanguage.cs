/*
 * Holds two settable static strings, one per project language value.
 */
namespace zenneNia.Util{
    public struct ProjectLanguage {
        public static string CSharp = "CSharp";
        public static string VisualBasic = "vbproj";
    }
}

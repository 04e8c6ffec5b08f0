/*
 * Holds the two settings values read from the config file's root.
 */
namespace zenneNia.CodeGen.Models
{
    public class ZenneNiaConfig
    {
        public string TestAttribute { get; set; }

        public string TestElement { get; set; }
    }
}

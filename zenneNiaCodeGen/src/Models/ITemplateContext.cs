/*
 * Declares what a template reads: a table and the project namespace.
 */
using zenneNia.CodeGen.Models.zenneNia;

namespace zenneNia.CodeGen.Models
{
    public interface ITemplateContext
    {
        Table Table { get; set; }
        string ProjectNamespace { get; set; }
    }
}

using System.Linq;

namespace zenneNia.CodeGen.Models
{
    public interface ITemplatedFile
    {
        /// <summary>
        /// Gets the name of the project the file should be included in.
        /// </summary>
        string ProjectName { get; }
        /// <summary>
        /// Gets the relative path from the solution directory where the file should be copied.
        /// </summary>
        string RelativeDestinationFolder { get; }
        /// <summary>
        /// Read-only, so implementers derive it themselves. The other two members describe the
        /// destination as a project name and a folder relative to the solution.
        /// </summary>
        string FullDestinationFilePath {get;}
    }
}

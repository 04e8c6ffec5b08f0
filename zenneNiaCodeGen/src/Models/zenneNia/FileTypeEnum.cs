/*
 * Names three kinds of generated file.
 */
namespace zenneNia.CodeGen.Models.zenneNia {
 public enum FileTypeEnum
    {
        /// <summary>
        /// Starts at 1, so default(FileTypeEnum), which is 0, matches no member.
        /// </summary>
        Model = 1,
        Controller = 2,
        View = 3,
    }
}

/*
 * Lists run outcomes; NotRun is 0, so it is the default value.
 */
using zenneNia.CodeGen.Models;

namespace zenneNia.CodeGen.T4
{
    public enum RunResult
    {
        NotRun = 0,
        Success = 1,
        Error = 2,
        Warning = 3
    }
}

using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace SysaVan.Diagnostics
{
    /// <summary>
    /// Names the calling method for the log lines, as "Namespace.Class.Method".
    /// </summary>
    static class MethodTrace
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFullyQualifiedMethodName()
        {
            MethodBase caller = new StackFrame(1).GetMethod();
            return caller.DeclaringType.FullName + "." + caller.Name;
        }
    }
}

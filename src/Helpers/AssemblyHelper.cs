using System.Reflection;

namespace _Common.Survey.Helpers
{
    /// <summary>
    /// Gives the program's own assembly, from which the application folder is found.
    /// </summary>
    internal class AssemblyHelper
    {
        internal Assembly GetAssembly()
        {
            return typeof(AssemblyHelper).Assembly;
        }
    }
}

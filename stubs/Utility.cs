// Stand-in for the program's utilities (Utility, Utility.Types): application profiles, the
// string lookup by number, and a cancellation token.
namespace Utility
{
    public enum ApplicationProfile
    {
        QM,
        Elmerex,
        Mes,
    }

    public static class ResourceLookup
    {
        /// <summary>
        /// The program hides strings behind these numbers; none is decoded here, so the number's
        /// text comes back and a lookup by it finds nothing.
        /// </summary>
        public static string cs(int id)
        {
            return id.ToString();
        }
    }
}

namespace Utility.Types
{
    public class CancellationToken
    {
        public bool IsCancellationRequested { get; set; }
    }
}

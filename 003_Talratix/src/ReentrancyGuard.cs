using System;
using System.Threading.Tasks;

namespace Talratix
{
    /// <summary>
    /// Busy flag that keeps an async action from starting again while it runs.
    /// </summary>
    public class ReentrancyGuard
    {
        public bool Busy { get; set; }

        /// <summary>
        /// Runs call unless the guard is busy (see Util.WithoutReentrancyAsync).
        /// </summary>
        internal Task WithoutReentrancyAsync(Func<Task> call)
        {
            return Util.WithoutReentrancyAsync(this, call);
        }
    }
}

namespace Talratix
{
    /// <summary>
    /// Busy flag that keeps an async action from starting again while it runs.
    /// </summary>
    public class ReentrancyGuard
    {
        public bool Busy { get; set; }
    }
}

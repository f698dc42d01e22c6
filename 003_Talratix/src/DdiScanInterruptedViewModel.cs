/*
 * Rebuilds the DdiState from JSON and turns its interrupted reason into display text through
 * ScanUtil.MapToString.
 */
namespace Talratix
{
    internal class DdiScanInterruptedViewModel : BaseObservable
    {
        public string Reason { get; private set; }
        public DdiState State { get; private set; }

        public DdiScanInterruptedViewModel(string json)
        {
            State = new DdiState(json);
            Reason = ScanUtil.MapToString(State.InterruptedReason);
        }
    }
}

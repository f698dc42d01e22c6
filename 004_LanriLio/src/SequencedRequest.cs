using System.Threading;
using Newtonsoft.Json.Linq;

/// <summary>
/// One timed script call registered in a PendingCallTable: the callback token, its arguments, its
/// repeat interval and whether it runs only once (Pinned). Sequence numbers are unique per process.
/// </summary>
internal class SequencedRequest
{
    private static long lastSequence;

    public long Sequence { get; }
    public JToken Token { get; }
    public JToken[] Arguments { get; }
    public int RepeatMs { get; }
    public bool Pinned { get; }
    public JToken Payload { get; set; }
    public PeriodicTaskRunner Handler { get; set; }

    public SequencedRequest(JToken token, JToken[] arguments, int repeatMs, bool once)
    {
        Sequence = Interlocked.Increment(ref lastSequence);
        Token = token;
        Arguments = arguments;
        RepeatMs = repeatMs;
        Pinned = once;
    }
}

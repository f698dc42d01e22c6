// Replaces Rtsp.Messages.PortCouple of the SharpRTSP fork: a port (or channel) pair "a-b".
namespace Rtsp.Messages
{
    public class PortCouple
    {
        public PortCouple(int first, int second)
        {
            First = first;
            Second = second;
        }

        public int First { get; set; }
        public int Second { get; set; }

        internal static PortCouple Parse(string text)
        {
            var parts = text.Split('-');
            var first = int.Parse(parts[0]);
            return new PortCouple(first, parts.Length > 1 ? int.Parse(parts[1]) : first + 1);
        }

        public override string ToString() => First + "-" + Second;
    }
}

/*
 * Classifies each linear-acceleration reading as above the upper threshold, below the lower one,
 * or neither, by its squared magnitude. Each classification goes into a ThresholdWindow, a linked
 * list of recent samples built from pooled nodes. The window reports a state as sustained only
 * when its samples span at least a quarter second and about three quarters of them agree.
 * SensorChanged subscribers receive a two-element array of 1 or 0 flags, and only when either
 * sustained state flips.
 */
using Android.Hardware;

class LinearAccelerationSensor : SwitchSensor {

    /// <summary>
    /// These hold the last reported sustained states. Both start false, so no event fires until one
    /// of them first becomes true.
    /// </summary>
    bool upperState;
    bool lowerState;

    private float upperThreshold = 5f;
    private float lowerThreshold = 1f;
    private readonly ThresholdWindow window = new ThresholdWindow();

    public LinearAccelerationSensor() : base(SensorType.LinearAcceleration)
    {
    }

    public float UpperThreshold {
        get {
            return upperThreshold;
        }

        set {
            upperThreshold = value;
        }
    }

    public float LowerThreshold {
        get {
            return lowerThreshold;
        }

        set {
            lowerThreshold = value;
        }
    }

    public bool IsAboveUpperThreshold {
        get {
            return window.UpperSustained();
        }
    }

    public bool IsBelowLowerThreshold {
        get {
            return window.LowerSustained();
        }
    }

    /// <summary>
    /// Checks only that the device offers a default linear-acceleration sensor; nothing is
    /// registered.
    /// </summary>
    public static bool IsAvailable()
    {
        return SensorManager.FromContext(Android.App.Application.Context).GetDefaultSensor(SensorType.LinearAcceleration) != null;
    }

    private bool ExceedsUpperThreshold(SensorEvent e)
    {
        float x = e.Values[0];
        float y = e.Values[1];
        float z = e.Values[2];
        // Squared lengths are compared, so no square root is needed. With UpperThreshold 5, a
        // reading (3, 4, 0) gives 25, which is not greater than 25, so it does not count as upper.
        return x * x + y * y + z * z > UpperThreshold * UpperThreshold;
    }

    private bool FallsBelowLowerThreshold(SensorEvent e)
    {
        float x = e.Values[0];
        float y = e.Values[1];
        float z = e.Values[2];
        // With the default 1, a reading (0.6, 0.6, 0.6) gives 1.08, which is not below 1.
        return x * x + y * y + z * z < LowerThreshold * LowerThreshold;
    }

    public override void OnSensorChanged(SensorEvent e)
    {
        bool isUpper = ExceedsUpperThreshold(e);
        bool isLower = FallsBelowLowerThreshold(e);
        long time = e.Timestamp;

        // Add first expires samples older than half a second before this timestamp, so the states
        // read next reflect the updated window.
        window.Add(time, isUpper, isLower);

        bool changed = false;
        bool upper = window.UpperSustained();
        bool lower = window.LowerSustained();
        // Index 0 is the upper flag and index 1 the lower flag; each is 1 when sustained and 0
        // otherwise.
        float[] values = new float[] { upper ? 1f : 0f, lower ? 1f : 0f };

        if (upper != upperState) {
            changed = true;
            upperState = upper;
        }

        if (lower != lowerState) {
            changed = true;
            lowerState = lower;
        }

        // The base type check and raw-value forwarding are replaced here, so listeners hear only
        // state changes and never individual readings.
        if (changed) {
            InvokeSensorChanged(this, values);
        }
    }

    /// <summary>
    /// Keeps the samples of the last half second and tells whether enough of them
    /// lie beyond the upper or the lower threshold.
    /// </summary>
    private class ThresholdWindow {
        // Span of samples that are kept, in nanoseconds.
        private const long WindowNs = 500000000L;
        // Span the samples must cover before a state is reported, in nanoseconds.
        private const long MinSpanNs = 250000000L;
        // Minimum number of samples that are kept.
        private const int MinSamples = 4;

        private SampleNode head;
        private SampleNode tail;
        private int count;
        private int upperCount;
        private int lowerCount;
        private readonly NodePool pool = new NodePool();

        public void Add(long time, bool isUpper, bool isLower)
        {
            Expire(time - WindowNs);

            SampleNode node = pool.Rent();
            node.Time = time;
            node.IsUpper = isUpper;
            node.IsLower = isLower;
            node.Next = null;

            if (tail != null) {
                tail.Next = node;
            }
            tail = node;
            if (head == null) {
                head = node;
            }

            count++;
            if (isUpper) {
                upperCount++;
            }
            if (isLower) {
                lowerCount++;
            }
        }

        public void Clear()
        {
            while (head != null) {
                SampleNode node = head;
                head = node.Next;
                pool.Return(node);
            }

            tail = null;
            count = 0;
            upperCount = 0;
            lowerCount = 0;
        }

        public void Expire(long cutoff)
        {
            // The loop stops once three samples remain. After Add appends the new sample, the
            // window therefore holds at least four whenever that many have arrived, even if some
            // are older than the cutoff.
            while (count >= MinSamples && head != null && cutoff - head.Time > 0L) {
                SampleNode node = head;
                if (node.IsUpper) {
                    upperCount--;
                }
                if (node.IsLower) {
                    lowerCount--;
                }
                count--;

                head = node.Next;
                if (head == null) {
                    tail = null;
                }
                pool.Return(node);
            }
        }

        public bool UpperSustained()
        {
            if (tail == null || head == null) {
                return false;
            }

            // Until the kept samples cover a quarter second, neither state counts as sustained.
            if (tail.Time - head.Time >= MinSpanNs) {
                // Integer shifts give roughly 75 percent, rounded down per part: count 10 needs 5
                // + 2 = 7 upper samples, and count 4 needs 2 + 1 = 3. LowerSustained applies the
                // same rule to lowerCount.
                return upperCount >= (count >> 1) + (count >> 2);
            }

            return false;
        }

        public bool LowerSustained()
        {
            if (tail == null || head == null) {
                return false;
            }

            if (tail.Time - head.Time >= MinSpanNs) {
                return lowerCount >= (count >> 1) + (count >> 2);
            }

            return false;
        }
    }

    private class SampleNode {
        public long Time;
        public bool IsUpper;
        public bool IsLower;
        public SampleNode Next;
    }

    /// <summary>
    /// Returned nodes go onto a free list and are reused last-in first-out; Rent allocates a new
    /// node only when the list is empty. Reused nodes keep their old fields, so Add overwrites all
    /// four of them.
    /// </summary>
    private class NodePool {
        private SampleNode free;

        public SampleNode Rent()
        {
            SampleNode node = free;
            if (node == null) {
                node = new SampleNode();
            }
            else {
                free = node.Next;
            }

            return node;
        }

        public void Return(SampleNode node)
        {
            node.Next = free;
            free = node;
        }
    }
}

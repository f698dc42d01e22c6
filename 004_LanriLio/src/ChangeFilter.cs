/*
 * Forwards sample arrays to SamplesReceived only when they change: the first push always passes,
 * and later pushes pass only when one of the first count values moves by more than Tolerance.
 */
using System;
using System.Linq;

internal class ChangeFilter : ISampleSource
{
    public event EventHandler<float[]> SamplesReceived;

    private float[] mPrevious;

    private int mCount;

    private float mTolerance;
    public float Tolerance { get => mTolerance; set => mTolerance = value; }

    public ChangeFilter(int count)
    {
        mCount = count;
    }

    public void PushSamples(float[] values)
    {
        if (mPrevious == null)
        {
            mPrevious = values.ToArray();
            SamplesReceived?.Invoke(this, values);
            return;
        }

        for (int i = 0; i < values.Length; i++)
        {
            if (i >= mCount)
            {
                break;
            }

            // Values are compared with the last forwarded copy, not the last push. With Tolerance
            // 0.1 and a stored 1.0, a push of 1.05 is dropped and 1.2 is sent.
            var abs = Math.Abs(mPrevious[i] - values[i]);
            if (abs > Tolerance)
            {
                mPrevious = values.ToArray();
                SamplesReceived?.Invoke(this, values);
                return;
            }
        }
    }
}

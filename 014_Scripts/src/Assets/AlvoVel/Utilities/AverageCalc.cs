/*
 * Keeps the last values pushed in a ring buffer, each stamped with a time. Push writes after the
 * newest slot, and drops the oldest first when the buffer is full. Average adds from the oldest
 * with Add and divides with Divide, so a subclass supplies only the arithmetic for T. The
 * time-based subclasses stamp with Time.time, and Update drops stale values from the front; this
 * works because stamps grow in push order.
 */
using UnityEngine;

namespace AlvoVel
{
    /// <summary>
    /// The mean of the last values pushed, at most <c>capacity</c> of them (the oldest drops out first).
    /// </summary>
    public abstract class AverageCalc<T>
    {
        readonly T[] values;
        readonly float[] times;
        /// <summary>
        /// Index of the oldest value; the live values sit at start to start+Count-1, wrapping
        /// modulo the capacity.
        /// </summary>
        int start;

        protected AverageCalc(int capacity)
        {
            values = new T[capacity];
            times = new float[capacity];
        }

        public int Count { get; private set; }
        public bool IsFull => Count == values.Length;

        /// <summary>The time a pushed value is stamped with.</summary>
        protected virtual float Now => 0f;
        protected float OldestTime => times[start];

        public void Clear()
        {
            // The arrays are not cleared: old values stay, but with Count at 0 nothing reads them.
            start = 0;
            Count = 0;
        }

        public void Push(T value)
        {
            // Dropping the oldest first frees exactly the slot the new value goes into.
            if (IsFull) RemoveOldest();
            // Worked: capacity 4, start 2, Count 3 gives slot (2+3)%4 = 1, and Count becomes 4.
            int i = (start + Count++) % values.Length;
            values[i] = value;
            times[i] = Now;
        }

        protected void RemoveOldest()
        {
            // Callers check IsFull or Count > 0 first, so Count never goes below zero.
            start = (start + 1) % values.Length;
            Count--;
        }

        public T Average()
        {
            // Empty gives default, such as 0 or a zero vector.
            if (Count == 0) return default;
            T sum = values[start];
            // Worked: values 2, 4, 6 sum to 12, and Divide gives 4.
            for (int i = 1; i < Count; i++) sum = Add(sum, values[(start + i) % values.Length]);
            return Divide(sum, Count);
        }

        protected abstract T Add(T a, T b);
        protected abstract T Divide(T sum, int count);
    }

    /// <summary>
    /// An average over the values pushed in the last <see cref="LimitTime"/> seconds (game time), which <see cref="Update"/> keeps.
    /// </summary>
    public abstract class TimebaseAverageCalc<T> : AverageCalc<T>
    {
        public float LimitTime { get; set; }

        protected TimebaseAverageCalc(int capacity, float limitTime) : base(capacity) { LimitTime = limitTime; }

        protected override float Now => Time.time;

        /// <summary>Drops the values older than LimitTime before <paramref name="now"/>.</summary>
        public TimebaseAverageCalc<T> Update(float now)
        {
            while (Count > 0 && OldestTime < now - LimitTime) RemoveOldest();
            return this;
        }
    }

    public class AverageCalcVector3 : AverageCalc<Vector3>
    {
        public AverageCalcVector3(int capacity) : base(capacity) { }
        protected override Vector3 Add(Vector3 a, Vector3 b) => a + b;
        protected override Vector3 Divide(Vector3 sum, int count) => sum / count;
    }

    public class AverageCalcDouble : AverageCalc<double>
    {
        public AverageCalcDouble(int capacity) : base(capacity) { }
        protected override double Add(double a, double b) => a + b;
        protected override double Divide(double sum, int count) => sum / count;
    }

    public class TimebaseAverageCalcFloat : TimebaseAverageCalc<float>
    {
        public TimebaseAverageCalcFloat(int capacity, float limitTime) : base(capacity, limitTime) { }
        protected override float Add(float a, float b) => a + b;
        protected override float Divide(float sum, int count) => sum / count;
    }

    public class TimebaseAverageCalcVector3 : TimebaseAverageCalc<Vector3>
    {
        public TimebaseAverageCalcVector3(int capacity, float limitTime) : base(capacity, limitTime) { }
        protected override Vector3 Add(Vector3 a, Vector3 b) => a + b;
        protected override Vector3 Divide(Vector3 sum, int count) => sum / count;
    }
}

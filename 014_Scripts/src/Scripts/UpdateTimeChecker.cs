using UnityEngine;

namespace AlvoVel
{
    /// <summary>
    /// Says once per interval (game time) that the interval has passed.
    /// </summary>
    public class UpdateTimeChecker
    {
        float nextTime;

        public float IntervalDuration { get; set; }

        /// <param name="intervalDuration">Seconds between two true answers of <see cref="Can"/>.</param>
        /// <param name="canOnStart">Whether the first <see cref="Can"/> is true at once rather than after one interval.</param>
        public UpdateTimeChecker(float intervalDuration, bool canOnStart)
        {
            IntervalDuration = intervalDuration;
            nextTime = canOnStart ? Time.time : Time.time + intervalDuration;
        }

        /// <summary>True when the interval has passed since the last true answer; the next interval starts then.</summary>
        public bool Can
        {
            get
            {
                if (Time.time < nextTime) return false;
                nextTime = Time.time + IntervalDuration;
                return true;
            }
        }
    }
}

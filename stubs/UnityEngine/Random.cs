// Stand-in for UnityEngine.Random: numbers from one seeded generator, so runs repeat.
namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random s_Random = new System.Random(0);

        /// <summary>A float in [min, max].</summary>
        public static float Range(float min, float max) => min + (float)s_Random.NextDouble() * (max - min);
    }
}

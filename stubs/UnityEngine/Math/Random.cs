// Stand-in for Unity's UnityEngine.Random: a shared pseudo-random source (float Range inclusive, int Range max-exclusive).
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random _random = new System.Random();

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (float)_random.NextDouble() * (maxInclusive - minInclusive);
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive)
            {
                return minInclusive;
            }
            return _random.Next(minInclusive, maxExclusive);
        }
    }
}

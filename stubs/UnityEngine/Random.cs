// Stand-in for the Unity engine (UnityEngine): Random, a seedable pseudo-random source.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random source = new System.Random();

        // Host and tests: makes the following numbers repeatable.
        public static void InitState(int seed)
        {
            source = new System.Random(seed);
        }

        // min included, max excluded; min when the range is empty.
        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive > minInclusive ? source.Next(minInclusive, maxExclusive) : minInclusive;
        }
    }
}

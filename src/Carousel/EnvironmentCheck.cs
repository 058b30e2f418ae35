/*
 * Turns the machine's processor count and the runtime's major and minor version into a yes/no
 * answer. Each of two constant seeds is salted, mixed with those values and scrambled, then the
 * two results are combined and avalanched. The check passes when the low four bits of the final
 * value equal 13, so the answer changes only when those environment values change.
 */
using System;

namespace Carousel
{
    public static class EnvironmentCheck
    {
        private const int FirstSeed = 3054874;
        private const int SecondSeed = 5370824;

        public static bool IsEnvironmentValid()
        {
            int first = Scramble(FirstSeed, 27);
            int second = Scramble(SecondSeed, 55);
            return (Avalanche(Combine(first, second), 13) & 15) == 13;
        }

        private static int Scramble(int value, int salt)
        {
            int hash = value ^ salt;
            hash ^= Environment.ProcessorCount * 65537;
            hash ^= Environment.Version.Major * 31;
            hash ^= Environment.Version.Minor * 61;
            // Seven shift, xor and multiply rounds; int arithmetic wraps on overflow unless
            // checked arithmetic is turned on, so no exception is thrown.
            for (int round = 0; round < 7; round++)
            {
                hash = (hash << 5) ^ (hash >> 3);
                hash ^= -1640531527;
                hash *= -2048144789;
            }
            return hash;
        }

        private static int Combine(int first, int second)
        {
            int mixed = first ^ (second << 11);
            return mixed ^ (mixed >> 7) ^ ((first >> 3) + (second << 5));
        }

        private static int Avalanche(int value, int bits)
        {
            int x = value ^ bits ^ ((value ^ bits) >> 13);
            int y = x ^ (x << 9);
            int z = y ^ (y >> 17);
            return z ^ ((z << 5) & 2139062143);
        }
    }
}

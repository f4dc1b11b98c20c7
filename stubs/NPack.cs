// Stand-in for NPack's MersenneTwister (the NPack library is not served here): a small working
// Mersenne Twister (MT19937) generator, written from the published algorithm description.
using System;

namespace NPack
{
    public class MersenneTwister
    {
        private const int N = 624, M = 397;
        private readonly uint[] mt = new uint[N];
        private int mti;

        public MersenneTwister()
        {
            mt[0] = (uint)Environment.TickCount;
            for (mti = 1; mti < N; mti++)
            {
                mt[mti] = 1812433253u * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + (uint)mti;
            }
        }

        /// <summary>
        /// A value from minValue up to but not including maxValue.
        /// </summary>
        public int Next(int minValue, int maxValue)
        {
            return minValue + (int)(NextUInt() * (1.0 / 4294967296.0) * ((long)maxValue - minValue));
        }

        private uint NextUInt()
        {
            if (mti >= N)
            {
                for (int k = 0; k < N; k++)
                {
                    uint y = (mt[k] & 0x80000000u) | (mt[(k + 1) % N] & 0x7fffffffu);
                    mt[k] = mt[(k + M) % N] ^ (y >> 1) ^ ((y & 1u) != 0 ? 0x9908b0dfu : 0u);
                }
                mti = 0;
            }
            uint t = mt[mti++];
            t ^= t >> 11;
            t ^= (t << 7) & 0x9d2c5680u;
            t ^= (t << 15) & 0xefc60000u;
            t ^= t >> 18;
            return t;
        }
    }
}

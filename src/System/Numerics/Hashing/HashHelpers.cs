/*
 * Combine mixes two hash codes by rotating h1 left five bits, adding h1, then XORing h2.
 */
using System.Runtime.CompilerServices;
using System;

namespace System.Numerics.Hashing
{
    internal static class HashHelpers
    {
        /// <summary>
        /// Hashes a fresh Guid, so the value differs per process.
        /// </summary>
        public static readonly int RandomSeed = Guid.NewGuid().GetHashCode();
        public static int Combine(int h1, int h2)
        {
            uint rol5 = ((uint)h1 << 5) | ((uint)h1 >> 27);
            return ((int)rol5 + h1) ^ h2;
        }
    }
}

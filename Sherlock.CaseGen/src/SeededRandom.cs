/*
 * Deterministic random source: one ulong state is advanced by a fixed step on every draw and mixed
 * into a 64-bit output, and the bounded draws, picks, shuffles and samples all come from it. Every
 * call consumes draws, so the order of calls decides every later result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sherlock.CaseGen
{
    /// <summary>
    /// Deterministik sahte rastgele üreteci (SplitMix64). Aynı tohum her zaman aynı sırayı verir.
    /// </summary>
    public sealed class SeededRandom
    {
        ulong _state;

        public SeededRandom(ulong seed) { _state = seed; }

        public ulong NextUInt64()
        {
            unchecked
            {
                // The state advances before mixing, so the first draw from seed s mixes s plus the
                // step.
                ulong z = (_state += 0x9E3779B97F4A7C15UL);
                z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
                z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
                return z ^ (z >> 31);
            }
        }

        public int Next(int maxExclusive)
        {
            if (maxExclusive <= 0) throw new ArgumentOutOfRangeException(nameof(maxExclusive));
            return (int)(NextUInt64() % (ulong)maxExclusive);
        }

        public int Next(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) throw new ArgumentOutOfRangeException(nameof(maxExclusive));
            // Example: Next(1140, 1410) returns 1140 plus Next(270), a value from 1140 to 1409.
            return minInclusive + Next(maxExclusive - minInclusive);
        }

        public T Pick<T>(IReadOnlyList<T> items)
        {
            if (items == null || items.Count == 0) throw new ArgumentException("Liste boş.", nameof(items));
            return items[Next(items.Count)];
        }

        // Tekrarsız seçim: aynı öğe ikinci kez seçilmez.
        public List<T> Sample<T>(IReadOnlyList<T> items, int count)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));
            if (count < 0 || count > items.Count) throw new ArgumentOutOfRangeException(nameof(count),
                $"{items.Count} öğeden {count} seçilemez.");

            // The shuffle runs on a copy, so the caller's list is untouched; keeping the first
            // count items gives distinct picks. count equal to Count returns every item reordered,
            // and count 0 returns an empty list.
            var copy = new List<T>(items);
            Shuffle(copy);
            copy.RemoveRange(count, copy.Count - count);
            return copy;
        }

        public void Shuffle<T>(IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                // j ranges over 0..i, so an item can stay in place; a list of 0 or 1 items makes
                // no draws.
                int j = Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }
}

using System.Collections.Generic;
using System.Linq;

namespace EPFDPrepare
{
    /// <summary>
    /// A frequency range in MHz with its direction ("E" emission, "R" reception, or empty). Two
    /// ranges are equal when min, max and dir are equal, so a Freq serves as a dictionary key.
    /// </summary>
    public class Freq
    {
        public double min;
        public double max;
        public string dir;

        public override bool Equals(object obj)
        {
            return obj is Freq f && f.min == min && f.max == max && f.dir == dir;
        }

        public override int GetHashCode()
        {
            return (min.GetHashCode() * 397 ^ max.GetHashCode()) * 397 ^ (dir?.GetHashCode() ?? 0);
        }
    }

    /// <summary>
    /// A set of frequency ranges. Add joins a range with the ranges of the same direction that
    /// overlap or touch it; Remove cuts a band out of every range.
    /// </summary>
    public class FreqRanges
    {
        public List<Freq> ranges = new List<Freq>();

        /// <summary>
        /// Adds min-max, joined with every range of the same direction that overlaps or touches
        /// it: 10-12 and 12-14 give 10-14. The joined range takes the place of the first range it
        /// absorbs, else it goes last.
        /// </summary>
        public void Add(double min, double max, string dir)
        {
            var joined = new Freq { min = min, max = max, dir = dir };
            int at = -1;
            for (int i = 0; i < ranges.Count; i++)
            {
                Freq r = ranges[i];
                if (r.dir == dir && r.min <= joined.max && r.max >= joined.min)
                {
                    joined.min = System.Math.Min(joined.min, r.min);
                    joined.max = System.Math.Max(joined.max, r.max);
                    if (at < 0)
                        at = i;
                    ranges.RemoveAt(i);
                    i--;
                }
            }
            ranges.Insert(at < 0 ? ranges.Count : at, joined);
        }

        /// <summary>
        /// Cuts min-max out of every range, whatever its direction: 10-20 minus 12-15 leaves 10-12
        /// and 15-20; a range inside min-max goes.
        /// </summary>
        public void Remove(double min, double max)
        {
            var rest = new List<Freq>();
            foreach (Freq r in ranges)
            {
                if (r.max <= min || r.min >= max)
                {
                    rest.Add(r);
                    continue;
                }
                if (r.min < min)
                    rest.Add(new Freq { min = r.min, max = min, dir = r.dir });
                if (r.max > max)
                    rest.Add(new Freq { min = max, max = r.max, dir = r.dir });
            }
            ranges = rest;
        }

        /// <summary>Orders the ranges by their lower, then upper edge.</summary>
        public void Sort()
        {
            ranges = ranges.OrderBy(r => r.min).ThenBy(r => r.max).ToList();
        }

        /// <summary>The ranges as "min - max", separated by ", ".</summary>
        public string AllRanges => string.Join(", ", ranges.Select(r => $"{r.min} - {r.max}"));

        /// <summary>The ranges as "min - max", one per line.</summary>
        public string AllRangesBreak => string.Join("\n", ranges.Select(r => $"{r.min} - {r.max}"));

        /// <summary>Equal when both hold equal ranges in the same order.</summary>
        public override bool Equals(object obj)
        {
            return obj is FreqRanges f && f.ranges.SequenceEqual(ranges);
        }

        public override int GetHashCode()
        {
            return ranges.Aggregate(17, (h, r) => h * 31 ^ r.GetHashCode());
        }
    }
}

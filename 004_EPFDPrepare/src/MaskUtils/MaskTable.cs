/*
 * Holds an ascending list of axis values and finds the entries that bracket, or lie nearest to, a
 * query value. Values are appended with AddValue, then SetProperties must run once to detect
 * whether the spacing is uniform. Lookups then use direct arithmetic for uniform spacing or a
 * linear scan otherwise. FindLatInMask clamps every result into the table, which FindNearestIndex
 * relies on.
 */
using System;
using System.Collections.Generic;

namespace MaskUtils
{
    public class MaskTable
    {
        public List<double> table;

        private bool isIncrementConstant;
        private double increment;

        public MaskTable()
        {
            table = new List<double>();
            isIncrementConstant = false;
            increment = 0;
        }

        public void AddValue(double value)
        {
            table.Add(value);
        }

        /// <summary>
        /// Assumes ascending values and returns one of these: the index of an exact match, or the
        /// index just below the first larger entry, or 0 below the first entry, or table.Count
        /// above all entries. For example, [0,10,20] with 15 gives 1.
        /// </summary>
        private int FindIndexNonLineaire(double value)
        {
            int i;

            for (i = 0 ; i < table.Count ; i ++)
            {
                if (value == table[i])
                {
                    break;
                }
                else if (value < table[i])
                {
                    if(i>0)
                    {
                        i--;
                    }
                    break;
                }
            }

            return i;
        }

        private int FindIndexLinear(double value)
        {
            // With [0,10,20] and increment 10, 15 gives 1. The int cast truncates toward zero, and
            // out-of-range results are clamped by FindLatInMask.
            return (int)((value - table[0]) / increment);
        }

        public int FindIndex(double value)
        {
            if (isIncrementConstant)
            {
                return FindIndexLinear(value);
            }
            else
            {
                return FindIndexNonLineaire(value);
            }
        }

        public void FindLatInMask(double value,out double lowerValue, out double upperValue ,out int lowerIndex, out int upperIndex)
        {
            int valueIndex = FindIndex(value);

            if (valueIndex < 0)
            {
                valueIndex = 0;
            }
            else if (valueIndex >= table.Count)
            {
                valueIndex = table.Count - 1;
            }

            lowerValue = table[valueIndex];
            lowerIndex = valueIndex;

            // next point
            int upperIdx = valueIndex + 1;

            if (upperIdx >= table.Count)
            {
                upperIdx = table.Count - 1;
            }

            upperValue = table[upperIdx];
            upperIndex = upperIdx;
        }

        public int FindNearestIndex(double value)
        {
            int lowerIndex, upperIndex;
            double lowerValue, upperValue;

            FindLatInMask(value,out lowerValue, out upperValue, out lowerIndex, out upperIndex);

            // Picks upper when value lies at or past the midpoint, so between 10 and 20, 15 gives
            // upper and 14 gives lower. When clamping made both bounds the same entry, either
            // index is that entry.
            return (((upperValue - lowerValue) / 2 ) <= (value - lowerValue)) ? upperIndex : lowerIndex;
        }

        /// <summary>
        /// The spacing counts as uniform only if every gap, rounded to three decimals, equals the
        /// first gap. Values added after this call are not reflected in the flag or increment.
        /// </summary>
        public void SetProperties()
        {
            isIncrementConstant = true;

            double value = Double.MaxValue;

            for (int i = 0; i < table.Count; i++)
            {
                // examine only 1st 2nd point
                if (i == 1)
                {
                    value = Math.Round(Math.Abs(table[i] - table[i - 1]), 3, MidpointRounding.AwayFromZero);
                }
                else if (isIncrementConstant && i > 1)
                {
                    // increment between 2nd and 3th point round at 3 digit
                    double current = Math.Round(Math.Abs(table[i] - table[i - 1]), 3, MidpointRounding.AwayFromZero);

                    isIncrementConstant &= (value == current);
                }
            }

            increment = value;
        }
    }
}

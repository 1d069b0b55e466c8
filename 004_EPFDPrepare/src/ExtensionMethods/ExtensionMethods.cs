/*
 * Extension helpers used across the program: chunking lists, deleting and re-flagging DataTable
 * rows, type-tolerant reads from DataRow columns, joining and sanitizing strings, degree/radian
 * conversion, floor rounding to a number of decimals, and formatting integer lists compactly as
 * ranges. The DataRow readers treat a missing column differently. GetString, GetBool,
 * IsPresentNotEmpty and the DataRow AppendWithSpace return null or false for it. The numeric
 * readers fail with an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;

namespace ExtensionMethods
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Items are grouped by index divided by chunkSize, so 7 items with size 3 give chunks of
        /// 3, 3 and 1, in their original order. An empty list gives an empty result, and a
        /// chunkSize of 0 throws DivideByZeroException.
        /// </summary>
        public static List<List<T>> ChunkBy<T>(this List<T> source, int chunkSize)
        {
            return source
                .Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / chunkSize)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();
        }

        /// <summary>
        /// Select returns an array snapshot, so marking rows deleted does not disturb the
        /// iteration. Rows are only flagged Deleted until AcceptChanges, except Added rows, which
        /// are removed at once. The same table is returned for chaining.
        /// </summary>
        public static DataTable Delete(this DataTable table, string filter)
        {
            table.Select(filter).Delete();
            return table;
        }

        public static void Delete(this IEnumerable<DataRow> rows)
        {
            foreach (var row in rows) row.Delete();
        }

        public static void SetAdded(this DataTable dt)
        {
            // AcceptChanges must come first because DataRow.SetAdded only accepts Unchanged rows.
            // It also drops rows already marked Deleted, so afterwards every remaining row is
            // Added.
            dt.AcceptChanges();
            foreach (DataRow dr in dt.Rows) dr.SetAdded();
        }

        /// <summary>
        /// Returns false when the column is missing. A string value counts only if it is non-empty,
        /// and any other type counts only if it is not DBNull. A DBNull value is not a string, so
        /// it takes the second branch.
        /// </summary>
        public static bool IsPresentNotEmpty(this DataRow dr, string column)
        {
            bool present = false;

            if (!dr.Table.Columns.Contains(column))
                return present;

            if (dr[column].GetType() == typeof(string))
            {
                present = !string.IsNullOrEmpty(dr.GetString(column));
            }
            else
            {
                present = !dr.IsNull(column);
            }

            return present;
        }

        /// <summary>
        /// Null means the column does not exist, while an empty string means it exists but holds
        /// DBNull. A non-string value makes the cast throw InvalidCastException.
        /// </summary>
        public static string GetString(this DataRow dr, string column)
        {
            if (!dr.Table.Columns.Contains(column))
                return null;

            if (dr.IsNull(column))
                return "";

            return (string)dr[column];
        }

        /// <summary>
        /// Returns null both for a missing column and for DBNull, so callers cannot tell the two
        /// apart.
        /// </summary>
        public static bool? GetBool(this DataRow dr, string column)
        {
            if (!dr.Table.Columns.Contains(column))
                return null;

            if (dr.IsNull(column))
                return null;

            return (bool)dr[column];
        }

        /// <summary>
        /// Returns null for a missing column, addstr alone for DBNull, and the stored text alone
        /// when addstr is null or empty. Otherwise the two are joined by a space, so "North" and
        /// "pole" give "North pole". A stored empty string is still joined, so it and "B" give "
        /// B".
        /// </summary>
        public static string AppendWithSpace(this DataRow dr, string column, string addstr)
        {
            if (!dr.Table.Columns.Contains(column))
                return null;

            if (dr.IsNull(column))
                return addstr;

            if (string.IsNullOrEmpty(addstr))
                return (string)dr[column];

            return string.Join(" ", ((string)dr[column]), addstr);
        }

        /// <summary>
        /// The column is added only when no column of that name exists; an existing column keeps
        /// its type even if it differs.
        /// </summary>
        public static void AddSafe(this DataColumnCollection dr, string column, Type type)
        {
            if (!dr.Contains(column))
                dr.Add(column, type);
        }

        public static float toRad(this float deg)
        {
            // Multiplies by pi/180, so 180 gives about 3.14159. The float overloads compute in
            // double and narrow the result back to float.
            return (float)(deg * 0.01745329252);
        }
        public static float toDeg(this float rad)
        {
            // Multiplies by 180/pi, so 3.14159 gives about 180.
            return (float)(rad * 57.2957795129);
        }
        public static double toRad(this double deg)
        {
            return deg * 0.01745329252;
        }
        public static double toDeg(this double rad)
        {
            return rad * 57.2957795129;
        }

        /// <summary>
        /// Rounds down (toward negative infinity) to the given number of decimals: 12.7499 with 3
        /// gives 12.749. Computed in decimal, so 4.35 with 2 stays 4.35.
        /// </summary>
        public static double RoundDown(this double value, int decimals)
        {
            // A negative decimals also works: with -1 the factor is 0.1, so 123.4 gives 120. The
            // decimal conversions throw OverflowException for NaN, infinity or magnitudes beyond
            // the decimal range.
            decimal factor = (decimal)Math.Pow(10, decimals);
            return (double)(Math.Floor((decimal)value * factor) / factor);
        }

        /// <summary>
        /// If either side is null or empty, the other side is returned unchanged, so no stray space
        /// appears; two nulls give null.
        /// </summary>
        public static string AppendWithSpace(this string thistr, string addstr)
        {            
            if (string.IsNullOrEmpty(addstr))
                return thistr;

            if (string.IsNullOrEmpty(thistr))
                return addstr;

            return string.Join(" ", thistr, addstr);
        }

        /// <summary>
        /// Follows the same rules as the string AppendWithSpace, with a separator chosen by the
        /// caller.
        /// </summary>
        public static string AppendWithDelim(this string thistr, string addstr, string c)
        {
            if (string.IsNullOrEmpty(addstr))
                return thistr;

            if (string.IsNullOrEmpty(thistr))
                return addstr;

            return string.Join(c, thistr, addstr);
        }        

        /// <summary>
        /// Null gives an empty string. Every character that is invalid in a file name or path on
        /// the current platform becomes an underscore, so "a/b" gives "a_b".
        /// </summary>
        public static string SanitizeFilename(this string fn)
        {
            if (fn == null) return "";

            string invalidChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());

            foreach (char c in invalidChars)
            {
                fn = fn.Replace(c.ToString(), "_");
            }
            return fn;
        }

        /// <summary>
        /// Works on a sorted copy, so the caller's list is left untouched. Fewer than five values
        /// are listed plainly. Otherwise each run of consecutive integers collapses, so 1,2,3,5,7,8
        /// gives "1 - 3, 5, 7 - 8". A repeated value breaks a run, so 1,1,2,3,4 gives "1, 1 - 4".
        /// </summary>
        public static string ToRangeString(this IList<int> list, string rangeSeparator = " - ")
        {
            var internalList = new List<int>(list);
            internalList.Sort();
            if (internalList.Count < 5) return string.Join(", ", internalList);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < internalList.Count; i++)
            {
                var head = internalList[i];
                sb.Append(internalList[i]);
                while (i < internalList.Count - 1 && internalList[i + 1] == internalList[i] + 1) i++;
                if (head != internalList[i])
                    sb.Append(rangeSeparator).Append(internalList[i]);
                if (i != internalList.Count - 1)
                    sb.Append(", ");
            }
            return sb.ToString();
        }

        public static int GetIntField(this DataRow row, string field)
        {
            int value = 0;

            // The reader is chosen from the column's declared DataType, not from the stored value.
            // Only short, int and long columns are accepted. Any other type throws, and a DBNull
            // value makes Field<T> throw.
            if (row.Table.Columns[field].DataType == typeof(short))
                value = row.Field<short>(field);
            else if (row.Table.Columns[field].DataType == typeof(Int64))
                value = (int)row.Field<Int64>(field);
            else if (row.Table.Columns[field].DataType == typeof(Int32))
                value = row.Field<Int32>(field);
            else
                throw new Exception("Cannot determine the type of integer format of the field '" + field + "'");

            return value;
        }

        /// <summary>
        /// Unlike GetIntField, this dispatches on the runtime type of the stored value. DBNull
        /// yields null, and integer-typed values throw.
        /// </summary>
        public static double? GetDouble(this DataRow mRow, string field)
        {
            double? value = null;

            if (!mRow.IsNull(field))
            {
                if (mRow[field].GetType() == typeof(float))
                    value = (double?)mRow.Field<float>(field);
                else if (mRow[field].GetType() == typeof(double))
                    value = mRow.Field<double>(field);
                else if (mRow[field].GetType() == typeof(decimal))
                    value = (double)mRow.Field<decimal>(field);
                else
                    throw new Exception("Cannot determine the type of floating point format of the field '" + field +"'");
            }

            return value;
        }

        /// <summary>
        /// Accepts decimal, float, double and all three integer widths. Converting a float or
        /// double that is NaN, infinite or out of decimal range throws OverflowException.
        /// </summary>
        public static decimal? GetDecimal(this DataRow mRow, string field)
        {
            decimal? value = null;

            if (!mRow.IsNull(field))
            {
                if (mRow[field].GetType() == typeof(decimal))
                    value = mRow.Field<decimal>(field);
                else if (mRow[field].GetType() == typeof(float))
                    value = (decimal?)mRow.Field<float>(field);
                else if (mRow[field].GetType() == typeof(double))
                    value = (decimal?)mRow.Field<double>(field);
                else if (mRow[field].GetType() == typeof(Int64))
                    value = (decimal?)mRow.Field<Int64>(field);
                else if (mRow[field].GetType() == typeof(Int16))
                    value = (decimal?)mRow.Field<Int16>(field);
                else if (mRow[field].GetType() == typeof(Int32))
                    value = (decimal?)mRow.Field<Int32>(field);
                else
                    throw new Exception("Cannot determine the type of decimal format of the field '" + field + "'");
            }

            return value;
        }

        /// <summary>
        /// Double and decimal values are narrowed to float, so precision beyond about seven
        /// significant digits is lost.
        /// </summary>
        public static float? GetFloat(this DataRow mRow, string field)
        {
            float? value = null;

            if (!mRow.IsNull(field))
            {
                if (mRow[field].GetType() == typeof(float))
                    value = mRow.Field<float>(field);
                else if (mRow[field].GetType() == typeof(double))
                    value = (float?)mRow.Field<double>(field);
                else if (mRow[field].GetType() == typeof(decimal))
                    value = (float)mRow.Field<decimal>(field);
                else
                    throw new Exception("Cannot determine the type of floating point format of the field '" + field + "'");
            }

            return value;
        }
    }
}

/*
 * Loads three kinds of mask XML files (earth-station EIRP, space-station EIRP and PFD) into object
 * trees and answers point lookups against them. Each reader deserializes the file and copies the
 * id and reference bandwidth onto a wrapper. It then sorts every nested list by its axis value and
 * builds a MaskTable of those sorted values per list, so table index i names list element i. The
 * Get methods pick the nearest latitude row, find bracketing points in the inner tables and
 * interpolate with Helper.IntLinear. A wrapper works only after its reader has built the tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

namespace MaskUtils
{
    public static class MaskUtils
    {
        // A serializer built with a root override is not cached by XmlSerializer, so each is built
        // once here. The root element name comes from MaskStrings, so all three readers expect the
        // same root element.
        static readonly XmlSerializer EirpEsSerializer = new XmlSerializer(typeof(EirpEs), new XmlRootAttribute(MaskStrings.RootElement()));
        static readonly XmlSerializer EirpSsSerializer = new XmlSerializer(typeof(xml_EIRPSS), new XmlRootAttribute(MaskStrings.RootElement()));
        static readonly XmlSerializer PfdSerializer = new XmlSerializer(typeof(xml_PFD), new XmlRootAttribute(MaskStrings.RootElement()));

        /// <summary>
        /// Parse an EIRP ES mask
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static MaskEIRPEarth ReadEirpEsMaskFile(string file)
        {
            // The constructor presets ES_ID to -1 and refBW to 40, and the lines after
            // deserialization overwrite both from the file.
            MaskEIRPEarth mask = new MaskEIRPEarth();
            using (StreamReader reader = new StreamReader(file))
            {
                // Exceptions from opening or parsing the file are not caught here. The reader is
                // disposed before the tables are built.
                mask.XML = (EirpEs)EirpEsSerializer.Deserialize(reader);
            }
            mask.maskID = mask.XML.eirp_mask_es.mask_id;
            mask.ES_ID = mask.XML.eirp_mask_es.ES_ID;
            // A missing refbw_khz attribute leaves the field at 0, so a missing bandwidth and an
            // explicit zero both fall back to 40.
            mask.refBW = mask.XML.eirp_mask_es.refbw_khz != 0 ? mask.XML.eirp_mask_es.refbw_khz : 40;

            // Sorting has to happen before the tables are built, because GetEIRP applies a table's
            // index directly to by_a and eirp, so each list and its table must share one order.
            // List.Sort is unstable, so entries with equal keys keep no fixed order.
            mask.XML.eirp_mask_es.by_a.Sort((EirpLat b, EirpLat c) => { return b.a.CompareTo(c.a); });
            foreach (EirpLat item in mask.XML.eirp_mask_es.by_a)
                item.eirp.Sort((EirpOffAxis b, EirpOffAxis c) => { return b.d.CompareTo(c.d); });

            // LatTable lists each row's a value in ascending order. SetProperties then decides
            // whether lookups can use fixed-step arithmetic.
            mask.XML.eirp_mask_es.LatTable = new MaskTable();
            foreach (EirpLat item in mask.XML.eirp_mask_es.by_a)
                mask.XML.eirp_mask_es.LatTable.AddValue(item.a);
            mask.XML.eirp_mask_es.LatTable.SetProperties();

            foreach (EirpLat a in mask.XML.eirp_mask_es.by_a)
            {
                // Each row gets its own off-axis table, so rows may use different d grids and
                // different numbers of points.
                a.OffAxisTable = new MaskTable();

                foreach (EirpOffAxis b in a.eirp)
                    a.OffAxisTable.AddValue(b.d);

                a.OffAxisTable.SetProperties();
            }

            return mask;
        }

        /// <summary>
        /// Parse an EIRP SS mask
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static MaskEIRPSpace ReadEIRPSSMaskFile(string file)
        {
            // Same steps as the earth-station reader, applied to eirp_mask_ss and without an
            // ES_ID.
            MaskEIRPSpace mask = new MaskEIRPSpace();
            using (StreamReader reader = new StreamReader(file))
            {
                mask.XML = (xml_EIRPSS)EirpSsSerializer.Deserialize(reader);
            }
            mask.maskID = mask.XML.eirp_mask_ss.mask_id;
            mask.refBW = mask.XML.eirp_mask_ss.refbw_khz != 0 ? mask.XML.eirp_mask_ss.refbw_khz : 40;

            mask.XML.eirp_mask_ss.by_a.Sort((EirpLat a, EirpLat b) => { return a.a.CompareTo(b.a); });
            foreach (EirpLat item in mask.XML.eirp_mask_ss.by_a)
                item.eirp.Sort((EirpOffAxis a, EirpOffAxis b) => { return a.d.CompareTo(b.d); });

            mask.XML.eirp_mask_ss.LatTable = new MaskTable();
            foreach (EirpLat item in mask.XML.eirp_mask_ss.by_a)
                mask.XML.eirp_mask_ss.LatTable.AddValue(item.a);
            mask.XML.eirp_mask_ss.LatTable.SetProperties();

            foreach (EirpLat a in mask.XML.eirp_mask_ss.by_a)
            {
                a.OffAxisTable = new MaskTable();

                foreach (EirpOffAxis b in a.eirp)
                    a.OffAxisTable.AddValue(b.d);

                a.OffAxisTable.SetProperties();
            }

            return mask;
        }

        /// <summary>
        /// Parse a R15 PFD mask
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static MaskPFD ReadPFDMaskFile(string file)
        {
            MaskPFD mask = new MaskPFD();
            using (StreamReader reader = new StreamReader(file))
            {
                mask.XML = (xml_PFD)PfdSerializer.Deserialize(reader);
            }
            mask.maskID = mask.XML.pfd_mask.mask_id;
            mask.refBW = mask.XML.pfd_mask.refbw_khz != 0 ? mask.XML.pfd_mask.refbw_khz : 40;
            // b_name is compared against three names from MaskStrings. If none matches, type keeps
            // its default, AlphaDelta, the enum's zero value.
            if (mask.XML.pfd_mask.b_name == MaskStrings.AlphaDeltaName()) mask.type = MaskPFDType.AlphaDelta;
            else if (mask.XML.pfd_mask.b_name == MaskStrings.XDeltaName()) mask.type = MaskPFDType.XDelta;
            else if (mask.XML.pfd_mask.b_name == MaskStrings.AzElName()) mask.type = MaskPFDType.AzEl;

            // All three levels are sorted: rows by a, columns by b and points by c. This makes the
            // tables built below line up index for index with by_a, by_b and pfd.
            mask.XML.pfd_mask.by_a.Sort((xml_PFD_a a, xml_PFD_a b) => { return a.a.CompareTo(b.a); });
            foreach (xml_PFD_a a in mask.XML.pfd_mask.by_a)
            {
                a.by_b.Sort((xml_PFD_a_b x, xml_PFD_a_b y) => { return x.b.CompareTo(y.b); });
                foreach (xml_PFD_a_b b in a.by_b)
                    b.pfd.Sort((xml_PFD_a_b_c x, xml_PFD_a_b_c y) => { return x.c.CompareTo(y.c); });
            }


            mask.XML.pfd_mask.LatTable = new MaskTable();
            foreach (xml_PFD_a item in mask.XML.pfd_mask.by_a)
                mask.XML.pfd_mask.LatTable.AddValue(item.a);
            mask.XML.pfd_mask.LatTable.SetProperties();

            foreach (xml_PFD_a a in mask.XML.pfd_mask.by_a)
            {
                // AlphaXAzTable holds one row's b values, and GetQuasiPFD uses its indices to
                // choose columns in by_b.
                a.AlphaXAzTable = new MaskTable();

                foreach (xml_PFD_a_b b in a.by_b)
                    a.AlphaXAzTable.AddValue(b.b);

                a.AlphaXAzTable.SetProperties();
            }

            foreach (xml_PFD_a a in mask.XML.pfd_mask.by_a)
            {
                foreach (xml_PFD_a_b b in a.by_b)
                {
                    // Each column has its own c table, so columns in one row may be sampled on
                    // different grids.
                    b.DeltaElevTable = new MaskTable();

                    foreach (xml_PFD_a_b_c c in b.pfd)
                        b.DeltaElevTable.AddValue(c.c);

                    b.DeltaElevTable.SetProperties();
                }
            }

            return mask;
        }
    }

    #region XML EirpEs classes

    [XmlType(AnonymousType = true)]
    public class EirpLat
    {
        [XmlElement("eirp")]
        public List<EirpOffAxis> eirp;
        [XmlAttribute]
        public double a;

        /// <summary>
        /// Filled by the readers after load and null until then, so GetEIRP throws on a tree that
        /// did not come from a reader.
        /// </summary>
        [XmlIgnore]
        public MaskTable OffAxisTable;
    }

    [XmlType(AnonymousType = true)]
    public class EirpOffAxis
    {
        /// <summary>
        /// d is the key that GetEIRP's off_axis is searched against, and Value, taken from the
        /// element text, is the EIRP returned for it.
        /// </summary>
        [XmlAttribute]
        public double d;
        [XmlText]
        public double Value;
    }

    [XmlType(AnonymousType = true)]
    public class EirpEsHead
    {
        [XmlElement("by_a")]
        public List<EirpLat> by_a;
        [XmlAttribute]
        public int mask_id;
        [XmlAttribute]
        public double low_freq_mhz;
        [XmlAttribute]
        public double high_freq_mhz;
        [XmlAttribute]
        public double refbw_khz;
        [XmlAttribute]
        public string a_name;
        [XmlAttribute]
        public string d_name;
        [XmlAttribute]
        public int ES_ID;
        [XmlAttribute]
        public double min_elev;

        [XmlIgnore]
        public MaskTable LatTable;
    }

    [XmlType(AnonymousType = true)]
    [XmlRoot(IsNullable = false, Namespace = "")]
    public class EirpEs
    {
        public EirpEsHead eirp_mask_es;
        [XmlAttribute]
        public uint ntc_id;
        [XmlAttribute]
        public string sat_name;
    }



    #endregion

    /// <summary>
    /// This class is used to parse and interpret signal mask EIRP files from Space Network Limits
    /// </summary>
    public class MaskEIRPEarth
    {
        public int maskID;
        public int ES_ID;
        public double refBW;
        public EirpEs XML;

        public MaskEIRPEarth()
        {
            ES_ID = -1;
            refBW = 40;
        }

        /// <summary>
        /// Returns the EIRP for a given latitude and off-axis angle
        /// </summary>
        /// <param name="lat"></param>
        /// <param name="off_axis"></param>
        /// <returns></returns>
        public double GetEIRP(double lat, double off_axis)
        {
            double lowerLatVal, upperLatVal;
            int lowerLatIndex, upperLatIndex;
            XML.eirp_mask_es.LatTable.FindLatInMask(lat, out lowerLatVal, out upperLatVal, out lowerLatIndex, out upperLatIndex);

            int latIndex;
            // The nearer of the two bracketing rows is used, with no interpolation across
            // latitude. With rows at 0 and 10, lat 4 gives 5 > 4 and uses the row at 0, while lat
            // 5 gives 5 > 5 false and uses the row at 10, so a midpoint goes to the upper row.
            // Below the first row the first row is chosen, and above the last row the last.
            if ((upperLatVal - lowerLatVal) / 2 > lat - lowerLatVal)
                latIndex = lowerLatIndex;
            else
                latIndex = upperLatIndex;

            double lower3dbX1Val, upper3dbX1Val;
            int lower3dbX1Index, upper3dbX1Index;
            // Finds the two off-axis points around off_axis in the chosen row. Their indices
            // address that row's eirp list, which was sorted to match the table.
            XML.eirp_mask_es.by_a[latIndex].OffAxisTable.FindLatInMask(off_axis, out lower3dbX1Val, out upper3dbX1Val, out lower3dbX1Index, out upper3dbX1Index);
            double lower3dbYVal = XML.eirp_mask_es.by_a[latIndex].eirp[lower3dbX1Index].Value;
            double upper3dbYVal = XML.eirp_mask_es.by_a[latIndex].eirp[upper3dbX1Index].Value;

            // IntLinear holds the end values outside the row's range, so an off_axis beyond the
            // last point returns the last point's EIRP instead of extrapolating.
            return Helper.IntLinear(off_axis, lower3dbX1Val, lower3dbYVal, upper3dbX1Val, upper3dbYVal);
        }

    }


    /// <summary>
    /// This class is used to parse and interpret signal mask EIRP files from Space Network Limits
    /// </summary>
    public class MaskEIRPSpace
    {
        public int maskID;
        public double refBW;
        public xml_EIRPSS XML;

        public MaskEIRPSpace()
        {
            refBW = 40;
        }

        /// <summary>
        /// Returns the EIRP for a given latitude and off-axis angle
        /// </summary>
        /// <param name="lat"></param>
        /// <param name="off_axis"></param>
        /// <returns></returns>
        public double GetEIRP(double lat, double off_axis)
        {
            double lowerLatVal, upperLatVal;
            int lowerLatIndex, upperLatIndex;
            XML.eirp_mask_ss.LatTable.FindLatInMask(lat, out lowerLatVal, out upperLatVal, out lowerLatIndex, out upperLatIndex);

            int latIndex;
            // Same nearest-row rule as MaskEIRPEarth.GetEIRP: a query exactly halfway between two
            // rows takes the upper one.
            if ((upperLatVal - lowerLatVal) / 2 > lat - lowerLatVal)
            {
                latIndex = lowerLatIndex;
            }
            else
            {
                latIndex = upperLatIndex;
            }

            double lower3dbX1Val, upper3dbX1Val;
            int lower3dbX1Index, upper3dbX1Index;
            XML.eirp_mask_ss.by_a[latIndex].OffAxisTable.FindLatInMask(off_axis, out lower3dbX1Val, out upper3dbX1Val, out lower3dbX1Index, out upper3dbX1Index);
            double lower3dbYVal = XML.eirp_mask_ss.by_a[latIndex].eirp[lower3dbX1Index].Value;
            double upper3dbYVal = XML.eirp_mask_ss.by_a[latIndex].eirp[upper3dbX1Index].Value;

            return Helper.IntLinear(off_axis, lower3dbX1Val, lower3dbYVal, upper3dbX1Val, upper3dbYVal);

        }
    }
    #region XML EirpSS classes

    [XmlType(AnonymousType = true)]
    [XmlRoot(IsNullable = false, Namespace = "")]
    public class xml_EIRPSS
    {
        public xml_EIRPSS_head eirp_mask_ss;
        [XmlAttribute]
        public uint ntc_id;
        [XmlAttribute]
        public string sat_name;
    }

    [XmlType(AnonymousType = true)]
    public class xml_EIRPSS_head
    {
        [XmlElement("by_a")]
        public List<EirpLat> by_a;
        [XmlAttribute]
        public int mask_id;
        [XmlAttribute]
        public double low_freq_mhz;
        [XmlAttribute]
        public double high_freq_mhz;
        [XmlAttribute]
        public double refbw_khz;
        [XmlAttribute]
        public string a_name;
        [XmlAttribute]
        public string b_name;
        /// <summary>
        /// Replaced by the space-station reader after load, whatever the file held.
        /// </summary>
        public MaskTable LatTable;
    }

    #endregion




    #region XML PFD classes

    [XmlType(AnonymousType = true)]
    [XmlRoot(IsNullable = false, Namespace = "")]
    public class xml_PFD
    {
        public xml_PFD_head pfd_mask;
        [XmlAttribute]
        public string sat_name;
        [XmlAttribute]
        public int ntc_id;
    }

    [XmlType(AnonymousType = true)]
    public class xml_PFD_head
    {
        [XmlElement("by_a")]
        public List<xml_PFD_a> by_a;
        [XmlAttribute]
        public string c_name;
        [XmlAttribute]
        public string b_name;
        [XmlAttribute]
        public string a_name;
        [XmlAttribute]
        public string type;
        [XmlAttribute]
        public double high_freq_mhz;
        [XmlAttribute]
        public double low_freq_mhz;
        [XmlAttribute]
        public double refbw_khz;
        [XmlAttribute]
        public int mask_id;

        public MaskTable LatTable;
    }

    [XmlType(AnonymousType = true)]
    public class xml_PFD_a
    {
        [XmlElement("by_b")]
        public List<xml_PFD_a_b> by_b;
        [XmlAttribute]
        public double a;

        public MaskTable AlphaXAzTable;
    }

    [XmlType(AnonymousType = true)]
    public class xml_PFD_a_b
    {
        [XmlElement("pfd")]
        public List<xml_PFD_a_b_c> pfd;
        [XmlAttribute]
        public double b;

        public MaskTable DeltaElevTable;
    }

    [XmlType(AnonymousType = true)]
    public class xml_PFD_a_b_c
    {
        [XmlAttribute]
        public double c;
        [XmlText]
        public double Value;
    }

    #endregion


    #region Classes

    public static class Helper
    {
        /// <summary>
        /// Assumes x1 &lt;= x2, which FindLatInMask guarantees on a sorted table. Below x1 it
        /// returns y1 and above x2 it returns y2. When the x values are within 1E-05 it returns y1
        /// rather than divide by nearly zero. For points (0, 10) and (10, 0) at x = 4, m = -1 and c
        /// = 10, giving 6.
        /// </summary>
        public static double IntLinear(double x, double x1, double y1, double x2, double y2)
        {
            if (x < x1) return y1;
            else if (x > x2) return y2;
            else if (Math.Abs(x1 - x2) < 1E-05) return y1;
            else
            {
                // c is the intercept written as one fraction, so m * x + c passes through both
                // points.
                double m = (y1 - y2) / (x1 - x2);
                double c = (x1 * y2 - x2 * y1) / (x1 - x2);

                return m * x + c;
            }
        }
    }


    public class MaskTable
    {
        /// <summary>
        /// Values are kept in the order added. The readers add them already sorted, and both
        /// searches rely on that order.
        /// </summary>
        public List<double> table;
        public bool isSymetric;
        /// <summary>
        /// These stay false and 0 until SetProperties runs, so a table used before then falls back
        /// to the linear scan.
        /// </summary>
        bool _isUniform;
        double interval;

        public MaskTable()
        {
            table = new List<double>();
            isSymetric = false;
            _isUniform = false;
            interval = 0;
        }

        public void AddValue(double value)
        {
            table.Add(value);
        }

        /// <summary>
        /// Scans from the start and returns the index of the last value not above value. In [0, 5,
        /// 20], 7 stops at 20 and steps back to 1, and 5 returns 1 exactly. A value below the first
        /// entry returns 0, and a value above every entry, such as 25, runs off the end and returns
        /// Count, which FindLatInMask clamps.
        /// </summary>
        private int FindIndexNonUniform(double value)
        {
            int i;
            for (i = 0; i < table.Count; i++)
            {
                if (value == table[i])
                    break;
                else if (value < table[i])
                {
                    if (i > 0)
                        i--;
                    break;
                }
            }

            return i;
        }

        private int FindIndexUniform(double value)
        {
            // Truncates toward zero. In [0, 10, 20], 15 gives 1 and 25 gives 2, while -5 also
            // gives 0. Results past either end are clamped by FindLatInMask.
            return (int)((value - table[0]) / interval);
        }

        public int FindIndex(double value)
        {
            if (!_isUniform)
                return FindIndexNonUniform(value);
            else
                return FindIndexUniform(value);
        }

        /// <summary>
        /// Returns the table value at or below value and the next one above it, with both indices
        /// clamped into the table. Past the last entry both outputs are the last entry, and below
        /// the first they are the first and second entries. A one-entry table gives that entry
        /// twice, and an empty table throws.
        /// </summary>
        public void FindLatInMask(double value, out double lowerValue, out double upperValue, out int lowerIndex, out int upperIndex)
        {
            int index = FindIndex(value);
            if (index < 0)
                index = 0;
            else if (index >= table.Count)
                index = table.Count - 1;

            lowerValue = table[index];
            lowerIndex = index;

            int upper = index + 1;
            if (upper >= table.Count)
                upper = table.Count - 1;

            upperValue = table[upper];
            upperIndex = upper;
        }

        /// <summary>
        /// Must run after the last AddValue, since later values are not reflected here. The table
        /// counts as uniform when every neighbour gap, rounded to 3 decimals, equals the first gap,
        /// which becomes interval. For example, [0, 10, 20] is uniform and [0, 5, 20] is not. A
        /// one-value table stays uniform with interval double.MaxValue, so lookups map to index 0.
        /// </summary>
        public void SetProperties()
        {
            // Assume min 3 angles
            _isUniform = true;
            double min_diff = double.MaxValue;
            for (int i = 0; i < table.Count; i++)
            {

                if (i == 1)
                    min_diff = Math.Round(Math.Abs(table[i] - table[i - 1]), 3, MidpointRounding.AwayFromZero);
                else if (_isUniform && i > 1)
                {
                    double temp = Math.Round(Math.Abs(table[i] - table[i - 1]), 3, MidpointRounding.AwayFromZero);
                    _isUniform = _isUniform && (min_diff == temp);
                }
            }
            interval = min_diff;
            isSymetric = CheckSymmetric();
        }


        /// <summary>
        /// Compares absolute values of mirrored entries from both ends toward the middle. [-10, 0,
        /// 10] is symmetric, but [0, 10, 20] is not, because 0 and 20 differ. Tables with zero or
        /// one value count as symmetric.
        /// </summary>
        bool CheckSymmetric()
        {
            bool sym = true;
            if (sym)
            {
                if (table.Count > 1)
                {
                    for (int i = 0; i < table.Count / 2; i++)
                    {
                        sym = (Math.Abs(table[i]) == Math.Abs(table[table.Count - 1 - i]));
                        if (!sym) break;
                    }
                }

            }
            return sym;
        }
    }

    #endregion

    #region PFD

    public enum MaskPFDType
    {
        AlphaDelta = 0,
        XDelta = 1,
        AzEl = 2,
    }

    public enum PFDTables
    {
        AlphaXAzTable = 0,
        DeltaLonElTable = 1,
        LatTable = 2,
    }

    /// <summary>
    /// This class is used to parse and interpret signal mask PFD files from Space Network Limits
    /// </summary>
    public class MaskPFD
    {

        public int maskID;
        public MaskPFDType type;
        /// <summary>
        /// MaskPFD has no constructor, so this stays 0 until ReadPFDMaskFile assigns the file value
        /// or 40.
        /// </summary>
        public double refBW;
        public xml_PFD XML;

        /// <summary>
        /// Finds the two nearest clostest values in the mask for a given latitude
        /// </summary>
        /// <param name="lat"></param>
        /// <param name="lowerLatVal"></param>
        /// <param name="upperLatVal"></param>
        /// <param name="lowerLatIndex"></param>
        /// <param name="upperLatIndex"></param>
        private void FindLatInMask(double lat, out double lowerLatVal, out double upperLatVal, out int lowerLatIndex, out int upperLatIndex)
        {
            XML.pfd_mask.LatTable.FindLatInMask(lat, out lowerLatVal, out upperLatVal, out lowerLatIndex, out upperLatIndex);

        }

        /// <summary>
        /// Interpolates over the b and c axes within one latitude row. It brackets the b value
        /// between two columns and interpolates along c in each column using that column's own c
        /// table. It then interpolates those two results along b. If the columns at b = 0 and b =
        /// 10 give 4 and 8, a b of 5 returns 6.
        /// </summary>
        private double GetQuasiPFD(int latIndex, double alpha_or_X_or_Azimuth, double deltaLongitude_or_elevation)
        {
            double lowerAlphaVal, upperAlphaVal;
            int lowerAlphaIndex, upperAlphaIndex;
            XML.pfd_mask.by_a[latIndex].AlphaXAzTable.FindLatInMask(alpha_or_X_or_Azimuth, out lowerAlphaVal, out upperAlphaVal, out lowerAlphaIndex, out upperAlphaIndex);

            double lowerDeltaLongVal, upperDeltaLongVal;
            int lowerDeltaIndex, upperDeltaIndex;
            XML.pfd_mask.by_a[latIndex].by_b[lowerAlphaIndex].DeltaElevTable.FindLatInMask(deltaLongitude_or_elevation, out lowerDeltaLongVal, out upperDeltaLongVal, out lowerDeltaIndex, out upperDeltaIndex);
            double lowerDeltaLongYVal = XML.pfd_mask.by_a[latIndex].by_b[lowerAlphaIndex].pfd[lowerDeltaIndex].Value;
            double upperDeltaLongYVal = XML.pfd_mask.by_a[latIndex].by_b[lowerAlphaIndex].pfd[upperDeltaIndex].Value;

            //interpolate the delta longitude part
            double lowerAlphaInterY = Helper.IntLinear(deltaLongitude_or_elevation, lowerDeltaLongVal, lowerDeltaLongYVal, upperDeltaLongVal, upperDeltaLongYVal);
            // The out variables are reused here. The upper column may have a different c grid, so
            // its bracket is searched again rather than copied.
            XML.pfd_mask.by_a[latIndex].by_b[upperAlphaIndex].DeltaElevTable.FindLatInMask(deltaLongitude_or_elevation, out lowerDeltaLongVal, out upperDeltaLongVal, out lowerDeltaIndex, out upperDeltaIndex);

            double upperAlphaLowerDeltaYVal = XML.pfd_mask.by_a[latIndex].by_b[upperAlphaIndex].pfd[lowerDeltaIndex].Value;
            double upperAlphaUpperDeltaYVal = XML.pfd_mask.by_a[latIndex].by_b[upperAlphaIndex].pfd[upperDeltaIndex].Value;

            double upperAlphaInterY = Helper.IntLinear(deltaLongitude_or_elevation, lowerDeltaLongVal, upperAlphaLowerDeltaYVal, upperDeltaLongVal, upperAlphaUpperDeltaYVal);
            // Past the row's last column both columns are the same one, so this returns that
            // column's value unchanged.
            return Helper.IntLinear(alpha_or_X_or_Azimuth, lowerAlphaVal, lowerAlphaInterY, upperAlphaVal, upperAlphaInterY);
        }


        /// <summary>
        /// Returns the PFD of a particular mask for a given location, alpha or X value, and elevation (target or delta longitude).
        /// </summary>
        /// <param name="lat"></param>
        /// <param name="alpha_or_X_or_Azimuth"></param>
        /// <param name="deltaLongitude_or_elevation"></param>
        /// <returns></returns>
        public double GetPFD(double lat, double alpha_or_X_or_Azimuth, double deltaLongitude_or_elevation)
        {
            double lowerLatVal, upperLatVal;
            int lowerLatIndex, upperLatIndex;
            FindLatInMask(lat, out lowerLatVal, out upperLatVal, out lowerLatIndex, out upperLatIndex);

            int latIndex;
            // Same nearest-row rule as GetEIRP: interpolation happens only within the chosen row,
            // never across latitude.
            if ((upperLatVal - lowerLatVal) / 2 > lat - lowerLatVal)
            {
                latIndex = lowerLatIndex;
            }
            else
            {
                latIndex = upperLatIndex;
            }
            return GetQuasiPFD(latIndex, alpha_or_X_or_Azimuth, deltaLongitude_or_elevation);
        }

    }

    #endregion

}

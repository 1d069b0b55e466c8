/*
 * Loads an earth-station EIRP mask from XML and answers EIRP lookups by latitude and off-axis
 * angle. ReadEirpEsMaskFile deserializes the file and copies the identifiers. It then sorts the
 * latitude blocks and the points inside each block, and builds a MaskTable for the latitude axis
 * and for each block's off-axis axis. GetEIRP takes the nearest latitude block without
 * interpolating between latitudes. It then interpolates linearly between the two bracketing
 * off-axis points.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace MaskUtils
{
    public static class MaskUtils
    {
        // Built once: XmlSerializer does not cache a serializer made with a root override. The
        // document's root element is satellite_system, not the class name.
        static readonly XmlSerializer EirpEsSerializer = new XmlSerializer(typeof(EirpEs), new XmlRootAttribute("satellite_system"));

        public static MaskEIRPEarth ReadEirpEsMaskFile(string file)
        {
            //lecture du masque eirp vers l'es
            MaskEIRPEarth mask_eirp = new MaskEIRPEarth();
            using (var sr = new StreamReader(file))
            {
                mask_eirp.XML = (EirpEs)EirpEsSerializer.Deserialize(sr);
            }

            EirpEsHead header_eirp = mask_eirp.XML.eirp_mask_es;

            mask_eirp.maskID = header_eirp.mask_id;
            mask_eirp.ES_ID = header_eirp.ES_ID;
            // An absent or zero refbw_khz deserializes as 0 and falls back to 40.
            mask_eirp.refBW = (header_eirp.refbw_khz != 0) ? header_eirp.refbw_khz : 40;

            // sort by latitude
            header_eirp.ByLatitude.Sort(delegate (EirpLat x, EirpLat y) {
                return x.Latitude.CompareTo(y.Latitude);
            });

            // sort by off_axis
            foreach (var item in header_eirp.ByLatitude)
            {
                item.Points.Sort(delegate (EirpOffAxis x, EirpOffAxis y) {
                return x.OffAxis.CompareTo(y.OffAxis);
                });
            }

            // build latitude table
            header_eirp.LatTable = BuildTable(header_eirp.ByLatitude, row => row.Latitude);

            // build off-axis table
            foreach (var item in header_eirp.ByLatitude)
            {
                item.OffAxisTable = BuildTable(item.Points, point => point.OffAxis);
            }

            return mask_eirp;
        }

        /// <summary>
        /// SetProperties runs only after every value is added, as MaskTable requires.
        /// </summary>
        private static MaskTable BuildTable<T>(List<T> items, Func<T, double> selector)
        {
            MaskTable table = new MaskTable();

            foreach (var item in items)
            {
                table.AddValue(selector(item));
            }

            table.SetProperties();

            return table;
        }
    }

    /// <summary>
    /// Each by_a element holds one latitude in attribute a, together with its eirp points.
    /// </summary>
    [XmlType(AnonymousType = true)]
    public class EirpLat
    {
        [XmlElement("eirp")]
        public List<EirpOffAxis> Points;

        [XmlAttribute("a")]
        public double Latitude;

        [XmlIgnore]
        public MaskTable OffAxisTable;
    }

    /// <summary>
    /// Each eirp element holds an off-axis angle in attribute d and the EIRP value as element text.
    /// </summary>
    [XmlType(AnonymousType = true)]
    public class EirpOffAxis
    {
        [XmlAttribute("d")]
        public double OffAxis;

        [XmlText]
        public double Value;
    }

    [XmlType(AnonymousType = true)]
    public class EirpEsHead
    {
        [XmlElement("by_a")]
        public List<EirpLat> ByLatitude;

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

    public class MaskEIRPEarth
    {
        public int maskID;
        public int ES_ID;
        public double refBW;

        public EirpEs XML;

        public MaskEIRPEarth()
        {
            ES_ID = -1;
            refBW = 40; // kHZ
        }

        /// <summary>
        /// Needs a mask returned by ReadEirpEsMaskFile, because XML and the tables are dereferenced
        /// here and a new instance leaves XML null.
        /// </summary>
        public double GetEIRP(double lat, double off_axis)
        {
            // Find nearest latitude
            int latIndex = XML.eirp_mask_es.LatTable.FindNearestIndex(lat);

            EirpLat eirp = XML.eirp_mask_es.ByLatitude[latIndex];

            double low_value;
            double up_value;
            int low_index;
            int up_index;

            eirp.OffAxisTable.FindLatInMask(off_axis, out low_value, out up_value, out low_index, out up_index);

            // Points (0, 10) and (5, 0) with off_axis 2 give 6. Outside the point range,
            // FindLatInMask clamps and IntLinear returns the value of the nearer end, so an angle
            // beyond the last point returns the last EIRP.
            return Helper.IntLinear(off_axis, low_value, eirp.Points[low_index].Value, up_value, eirp.Points[up_index].Value);
        }
    }
}

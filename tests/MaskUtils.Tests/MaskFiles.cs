using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace MaskUtils.Tests
{
    /// <summary>
    /// Writes mask files with the library's own XML classes (rows and points deliberately out of
    /// order) and reads them back with the library's readers.
    /// </summary>
    static class MaskFiles
    {
        public static TMask Read<TXml, TMask>(TXml xml, Func<string, TMask> reader)
        {
            string file = Path.GetTempFileName();
            try
            {
                using (StreamWriter writer = new StreamWriter(file))
                    new XmlSerializer(typeof(TXml), new XmlRootAttribute(MaskStrings.RootElement())).Serialize(writer, xml);
                return reader(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// One EIRP row: pairs of (off-axis angle, value), written last point first.
        /// </summary>
        public static EirpLat Row(double a, params double[] points)
        {
            List<EirpOffAxis> eirp = new List<EirpOffAxis>();
            for (int i = 0; i < points.Length; i += 2)
                eirp.Insert(0, new EirpOffAxis { d = points[i], Value = points[i + 1] });
            return new EirpLat { a = a, eirp = eirp };
        }

        /// <summary>
        /// Rows at latitudes 30, -10, 20 (non-uniform); the -10 row is on a uniform grid, the 20
        /// row on a non-uniform one, the 30 row is flat.
        /// </summary>
        public static List<EirpLat> EirpRows()
        {
            return new List<EirpLat>
            {
                Row(30, 0, 30, 10, 30),
                Row(-10, 0, 50, 10, 30, 20, 20),
                Row(20, 0, 40, 5, 35, 25, 15),
            };
        }

        public static MaskEIRPEarth EsMask()
        {
            EirpEs xml = new EirpEs { ntc_id = 1, eirp_mask_es = new EirpEsHead { mask_id = 7, ES_ID = 3, by_a = EirpRows() } };
            return Read(xml, MaskUtils.ReadEirpEsMaskFile);
        }

        /// <summary>
        /// The PFD value is -150 + c - b/2 on latitude row 0 and 100 more on row 10, on b rows
        /// -10, 0, 10 whose c grids differ: 0..10, 0..20 and 0, 4, 10.
        /// </summary>
        public static MaskPFD PfdMask(string b_name)
        {
            List<xml_PFD_a> rows = new List<xml_PFD_a>();
            foreach (double a in new double[] { 10, 0 })
            {
                xml_PFD_a row = new xml_PFD_a { a = a, by_b = new List<xml_PFD_a_b>() };
                foreach (double[] grid in new[] { new double[] { 10, 10, 4, 0 }, new double[] { -10, 10, 0 }, new double[] { 0, 20, 10, 0 } })
                {
                    double b = grid[0];
                    row.by_b.Add(new xml_PFD_a_b
                    {
                        b = b,
                        pfd = grid.Skip(1).Select(c => new xml_PFD_a_b_c { c = c, Value = -150 + c - b / 2 + 10 * a }).ToList(),
                    });
                }
                rows.Add(row);
            }
            xml_PFD xml = new xml_PFD { ntc_id = 1, pfd_mask = new xml_PFD_head { mask_id = 9, refbw_khz = 4, b_name = b_name, by_a = rows } };
            return Read(xml, MaskUtils.ReadPFDMaskFile);
        }
    }
}

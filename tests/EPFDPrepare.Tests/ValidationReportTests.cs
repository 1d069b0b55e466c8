/*
 * Fills the shipped Word report templates through ValidateNotice against fresh SRS databases, then
 * reads one table back as text to see what was written. Report copies a template resource to a
 * temp file, Fill loads it with DocX, runs the filling step and saves it, and TableText reopens
 * the saved file with the Open XML SDK. Private filling methods are reached by reflection. The
 * last test calls CreateApplicableRange directly on group records built in memory, with no
 * database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DocumentFormat.OpenXml.Packaging;
using Novacode;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace EPFDPrepare.Tests
{
    /// <summary>
    /// The validation report of a notice (ValidateNotice), filled into the shipped report template
    /// from a database with values that are not given, the cases the report itself lists as issues;
    /// and its rows of beams folded together.
    /// </summary>
    public class ValidationReportTests
    {
        // The report template, as the summary page writes it out before the report is filled.
        private static string Report(string template)
        {
            string file = Path.Combine(Path.GetTempPath(), "epfdprep_" + Guid.NewGuid().ToString("N") + ".docx");
            // The templates are non-public static properties of the Resources class in the main
            // assembly, so reflection reads their bytes by property name.
            var bytes = typeof(DB).Assembly.GetType("EPFDPrepare.Properties.Resources")
                .GetProperty(template, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            File.WriteAllBytes(file, (byte[])bytes);
            return file;
        }

        // The text of the report's table at index, one line per row.
        private static string TableText(string report, int index)
        {
            // Only tables not nested in another table are counted, so an index of 10 means the
            // eleventh top-level table; cells are joined with "|" and rows with newlines.
            using (var doc = WordprocessingDocument.Open(report, false))
                return string.Join("\n", doc.MainDocumentPart.Document.Body.Descendants<W.Table>()
                    .Where(t => !t.Ancestors<W.Table>().Any()).ElementAt(index)
                    .Elements<W.TableRow>().Select(r => string.Join("|", r.Elements<W.TableCell>().Select(c => c.InnerText))));
        }

        /// <summary>
        /// table is the index read back after saving; template defaults to CoverTemplate, and the
        /// V10 test passes CoverTemplateV10.
        /// </summary>
        private static string Fill(Action<ValidateNotice, DocX> fill, int table, string template = "CoverTemplate")
        {
            string report = Report(template);
            using (var doc = DocX.Load(report))
            {
                fill(new ValidateNotice(), doc);
                // Saving comes first because TableText reopens the file from disk.
                doc.Save();
            }
            return TableText(report, table);
        }

        [Fact]
        public void OrbitCheckListsAPlaneWithoutItsNumberOfSatellites()
        {
            string db = Srs.V9();
            Srs.Exec(db, "INSERT INTO orbit (ntc_id, orb_id, apog, perig, inclin_ang) VALUES (101, 1, 1200, 1100, 53)");

            // The orbit row has apogee, perigee and inclination but no number of satellites, which
            // the report must list as an issue naming orbit 1.
            string text = Fill((v, doc) => v.ValidateOrbit(doc, db, 101), 10);

            Assert.Contains("Orbit ID: 1 - Number of satellites in plane", text);
        }

        /// <summary>
        /// PutCommonData is a private instance method, called with the notice id, the template's
        /// table 3 and the database path.
        /// </summary>
        private static readonly MethodInfo PutCommonData = typeof(ValidateNotice).GetMethod("PutCommonData", BindingFlags.NonPublic | BindingFlags.Instance);

        [Fact]
        public void CommonDataShowsAnOrbitWithoutInclination()
        {
            string db = Srs.V9();
            Srs.Exec(db, "INSERT INTO orbit (ntc_id, orb_id, apog, perig) VALUES (101, 1, 1200, 1100)");

            // "1200/1100/" is apogee and perigee followed by an empty inclination just before the
            // cell boundary.
            Assert.Contains("1200/1100/|", Fill((v, doc) => PutCommonData.Invoke(v, new object[] { 101, doc.Tables[3], db }), 3));
        }

        [Fact]
        public void CommonDataShowsALatitudeBandWithoutItsNumberOfSatellites()
        {
            string db = Srs.V9();
            Srs.Exec(db, "INSERT INTO sat_oper (ntc_id, lat_fr, lat_to) VALUES (101, -90, 90)");

            // The band from -90 to 90 is shown with an empty satellite-count cell after it.
            Assert.Contains("-90|90|", Fill((v, doc) => PutCommonData.Invoke(v, new object[] { 101, doc.Tables[3], db }), 3));
        }

        [Fact]
        public void V10CommonDataShowsAnOrbitWithoutInclination()
        {
            string db = Srs.V10();
            Srs.Exec(db, "INSERT INTO orbit (ntc_id, orb_id, apog_km, perig_km) VALUES (101, 1, 1200, 1100)");
            // The V10 method reads apog_km and perig_km and takes an extra second argument, passed
            // as null here.
            var put = typeof(ValidateNotice).GetMethod("PutCommonDataV10", BindingFlags.NonPublic | BindingFlags.Instance);

            Assert.Contains("1200/1100/|", Fill((v, doc) => put.Invoke(v, new object[] { 101, null, doc.Tables[3], db }), 3, "CoverTemplateV10"));
        }

        private static GrpInfo Group(int id, string beam, params string[] references)
        {
            // Every group gets the same frequency range, 10700 to 12700 MHz, marked 'E'.
            var freqs = new FreqRanges();
            freqs.Add(10700, 12700, "E");
            return new GrpInfo { grp_id = id, beam_name = beam, emi_rcp = "E", grp_min = 10700, grp_max = 12700, Freqs = freqs,
                limits = references.Select(r => new LimitInfo { direction = "down", rf_band_wdth = 40, rr_reference = r }).ToList() };
        }

        [Fact]
        public void BeamsFoldedTogetherListEachGroupOnce()
        {
            // Groups 1 and 2 carry limits 22.5C and 22.5D, while group 3 carries only 22.5C.
            var rows = new ValidateNotice().CreateApplicableRange(new List<GrpInfo> { Group(1, "A", "22.5C", "22.5D"), Group(2, "B", "22.5C", "22.5D"), Group(3, "C", "22.5C") });

            // All three groups fold into a single row whose beams read "C, A, B" and whose group
            // ids read "1-3", so each group appears once.
            Assert.Equal("C, A, B 1-3", string.Join(";", rows.Select(r => r.beam_name + " " + r.all_grp_id)));
        }
    }
}

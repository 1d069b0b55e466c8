/*
 * Tests the wrapper's MaskOperation request against a new masks database. Each test writes a mask
 * XML document to a temp file and sends Store, Extract or Delete through Op. Op wraps the request
 * in a JSON task for Wrapper.Run and returns the reply's EpfdMaskStatus as an int. Store is given
 * a filled file, Extract an empty path to write to, and Delete no path at all.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dbax32wrapper.Tests
{
    /// <summary>MaskOperation tasks run by the wrapper process on a masks database made from the schema.</summary>
    public class MaskOperationTests
    {
        // stEpfdStatus values in the reply
        private const int EPFD_OKAY = 0, EPFD_EC_UNKNOWN = -1, EPFD_EC_XML = -3;

        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own masks
        /// database.
        /// </summary>
        private readonly string masks = Wrapper.NewDb("masks");

        private static string TempFile(string text = null)
        {
            // With no text, nothing is written and only a unique path comes back. Extract uses it
            // as its target, and the error theory uses it as an input that does not exist.
            string file = Path.Combine(Path.GetTempPath(), "mask_" + Guid.NewGuid().ToString("N") + ".xml");
            if (text != null)
                File.WriteAllText(file, text);
            return file;
        }

        // the root element of a mask file, as the MaskUtils library names it
        private static readonly string Root = (string)typeof(MaskUtils.Helper).Assembly.GetType("MaskUtils.MaskStrings").GetMethod("RootElement").Invoke(null, null);

        /// <summary>
        /// sat_name is written escaped as &amp;amp;, and the first test reads the column back as
        /// 'SAT &amp; 1', so the stored value is unescaped.
        /// </summary>
        private static string MaskXml(uint ntcId, uint maskId) =>
            $"<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<{Root} ntc_id=\"{ntcId}\" sat_name=\"SAT &amp; 1\">\r\n" +
            $"  <pfd_mask type=\"azimuth_elevation\" mask_id=\"{maskId}\" low_freq_mhz=\"10700\" high_freq_mhz=\"12750\" />\r\n</{Root}>\r\n";

        /// <summary>
        /// DbFile sits at the top level of the task, while the ids, file path and operation name go
        /// in a nested Mask object.
        /// </summary>
        private int Op(string operation, uint ntcId, uint maskId, string file) =>
            (int)Wrapper.Run(new JObject
            {
                ["Req"] = "MaskOperation",
                ["DbFile"] = masks,
                ["Mask"] = new JObject { ["ntc_id"] = ntcId, ["mask_id"] = maskId, ["out_file"] = file, ["MaskOperation"] = operation }
            })["EpfdMaskStatus"];

        [Fact]
        public void Store_then_Extract_gives_the_same_XML_back()
        {
            string xml = MaskXml(90, 3), copy = TempFile();
            Assert.Equal(EPFD_OKAY, Op("Store", 90, 3, TempFile(xml)));
            Assert.Equal(EPFD_OKAY, Op("Extract", 90, 3, copy));
            // The strings must be exactly equal, so Extract has to return the declaration, CRLF
            // line endings and indentation just as they were stored.
            Assert.Equal(xml, File.ReadAllText(copy));
            // the columns that EPFDPrepare lists the masks by
            Assert.Equal("SAT & 1|P|Z",
                Wrapper.Exec(masks, "SELECT sat_name || '|' || f_mask || '|' || f_mask_type FROM masks WHERE ntc_id=90 AND mask_id=3"));
        }

        [Fact]
        public void Delete_removes_the_mask()
        {
            Assert.Equal(EPFD_OKAY, Op("Store", 90, 3, TempFile(MaskXml(90, 3))));
            Assert.Equal(EPFD_OKAY, Op("Delete", 90, 3, null));
            // After Delete, Extract on the same ids answers EPFD_EC_UNKNOWN (-1), the code a mask
            // that was never stored gets.
            Assert.Equal(EPFD_EC_UNKNOWN, Op("Extract", 90, 3, TempFile()));
            Assert.Equal(0L, Wrapper.Exec(masks, "SELECT COUNT(*) FROM masks"));
        }

        [Theory]
        [InlineData("Extract", EPFD_EC_UNKNOWN)]
        [InlineData("Delete", EPFD_EC_UNKNOWN)]
        [InlineData("Store", EPFD_EC_XML)]
        public void A_mask_that_is_not_there_answers_an_error(string operation, int status)
        {
            // The path names no existing file. Extract and Delete find no mask and answer -1,
            // while Store has no XML to read and answers -3.
            Assert.Equal(status, Op(operation, 90, 3, TempFile()));
        }
    }
}

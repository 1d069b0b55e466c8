/*
 * Checks two mask reads in Epfd. A scenario whose downlink range is matched by a mask linked
 * through mask_lnk1 gets no status items, and a mask file's band limits parse the same under a
 * comma-decimal culture. The second test restores the thread culture and deletes its file in
 * finally.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace EPFDPrepare.Tests
{
    /// <summary>
    /// Masks in Epfd: a scenario's linked masks (Epfd.ValidateScenarioMaskStatus) and the band read
    /// from a mask file (Epfd.GetMaskFrequencies).
    /// </summary>
    [Collection("Epfd limits")]
    public class EpfdMaskTests
    {
        [Fact]
        public void MaskLinkedThroughMaskLnk1CoversTheDownlinkRangeWhateverItsType()
        {
            string db = Srs.V10();
            // Scenario 1 has one E range, 10750-12750, and mask 1 holds 10.75-12.75, which is that
            // range divided by 1000. The mask's type letter is O.
            Srs.Exec(db, "INSERT INTO epfd_param (ntc_id, scen_id, scen_name) VALUES (101, 1, 'S'); " +
                         "INSERT INTO epfd_freq VALUES (101, 1, 1, 'E', 10750, 12750); " +
                         "INSERT INTO mask_info VALUES (101, 1, 10.75, 12.75, 'E', 'O'); " +
                         "INSERT INTO mask_lnk1 (scen_id, seq_no, ntc_id, orb_id, sat_orb_id, mask_id) VALUES (1, 1, 101, -1, -1, 1)");

            // An empty Items list means nothing is reported for the scenario.
            Assert.Empty(Epfd.ValidateScenarioMaskStatus(db, 101, Epfd.LoadScenarios(db, 101).Single()).Items);
        }

        [Fact]
        public void MaskFileBandIsReadAlikeWhereTheDecimalSeparatorIsAComma()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, $"<{Srs.MaskRoot}><pfd_mask low_freq_mhz=\"10700.5\" high_freq_mhz=\"11700.25\"/></{Srs.MaskRoot}>");
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // de-DE uses a comma as its decimal separator, so a parse tied to the current
                // culture would not give 10700.5 from '10700.5'.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(((double?)10700.5, (double?)11700.25), Epfd.GetMaskFrequencies(file));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                File.Delete(file);
            }
        }
    }
}

using System.Linq;
using Xunit;

namespace EPFDPrepare.Tests
{
    /// <summary>
    /// V10 validation of mask links: the part of a scenario's range that its linked masks
    /// leave uncovered (Epfd.ValidateScenarioMaskStatus, through FreqRanges). The limits are not
    /// loaded here, so the whole scenario range must be covered.
    /// </summary>
    [Collection("Epfd limits")]
    public class ScenarioMaskCoverageTests
    {
        [Theory]
        [InlineData("2", "10750 - 11750, 12500 - 12750")]
        [InlineData("1,2,3", null)]
        public void UncoveredPartOfTheDownlinkRangeIsReported(string linkedMasks, string uncovered)
        {
            string db = Srs.V10();
            Srs.Exec(db, "INSERT INTO epfd_param (ntc_id, scen_id, scen_name) VALUES (101, 1, 'S'); " +
                         "INSERT INTO epfd_freq VALUES (101, 1, 1, 'E', 10750, 12750); " +
                         "INSERT INTO mask_info VALUES (101, 1, 10.75, 11.75, 'P', 'A'); " +
                         "INSERT INTO mask_info VALUES (101, 2, 11.75, 12.5, 'P', 'A'); " +
                         "INSERT INTO mask_info VALUES (101, 3, 12.5, 12.75, 'P', 'A')");
            foreach (string mask in linkedMasks.Split(','))
                Srs.Exec(db, $"INSERT INTO mask_lnk1 (scen_id, seq_no, ntc_id, orb_id, sat_orb_id, mask_id) VALUES (1, {mask}, 101, -1, -1, {mask})");

            var check = Epfd.ValidateScenarioMaskStatus(db, 101, Epfd.LoadScenarios(db, 101).Single());

            Assert.Equal(uncovered == null ? new string[0] : new[] { $"Linked downlink masks do not cover the EPFD-limited scenario range(s) {uncovered} MHz." },
                         check.Items.Select(i => i.Message));
        }
    }
}

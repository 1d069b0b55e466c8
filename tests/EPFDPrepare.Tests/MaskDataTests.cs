/*
 * Covers reading a mask file, checking masks that share a band, and ExceptTwoWay. Read writes a
 * one-mask XML file, sets Epfd.limits to an empty sequence and switches the thread culture, then
 * calls GetMaskData and restores all three in finally. Errors recorded on a mask are read through
 * its non-public _errors property. The overlap test fills the static GlobalApplicableLimits and
 * MaskData, setting group and orbit fields by reflection through SetInternal, and resets both
 * afterwards.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;
using static EPFDPrepare.Epfd;

namespace EPFDPrepare.Tests
{
    /// <summary>
    /// Mask data of a notice: a mask file read (Epfd.GetMaskData), the check of masks sharing a band
    /// (Epfd.ValidateMultipleMasks), and the list helper ExceptTwoWay.
    /// </summary>
    [Collection("Epfd limits")]
    public class MaskDataTests
    {
        /// <summary>
        /// Sets a non-public instance property by name. A wrong name makes GetProperty return null,
        /// and the SetValue call then throws.
        /// </summary>
        private static void SetInternal(object item, string name, object value) =>
            item.GetType().GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(item, value);

        private static MaskItemDetailed Read(string maskId, string lowFreq, string culture)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, $"<{Srs.MaskRoot} ntc_id=\"101\" sat_name=\"S\"><pfd_mask type=\"A\" mask_id=\"{maskId}\" low_freq_mhz=\"{lowFreq}\" high_freq_mhz=\"11700\"/></{Srs.MaskRoot}>");
            Epfd.limits = Enumerable.Empty<DataRow>();
            CultureInfo current = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
                // fatal must be null. A fault such as a bad mask id is recorded on the returned
                // mask instead.
                MaskItemDetailed mask = Epfd.GetMaskData(file, out string fatal, false);
                Assert.Null(fatal);
                return mask;
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = current;
                Epfd.limits = null;
                File.Delete(file);
            }
        }

        [Fact]
        public void MaskIdThatIsNoNumberIsRecordedAsAnError()
        {
            // '7a' is not a number, so the mask's error list holds that message while the read
            // itself succeeds.
            MaskItemDetailed mask = Read("7a", "10700", "en-US");
            Assert.Contains("Mask ID is not in valid numerical format",
                (List<string>)typeof(MaskItemDetailed).GetProperty("_errors", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mask));
        }

        [Fact]
        public void FractionalBandIsReadAlikeWhereTheDecimalSeparatorIsAComma()
        {
            // Under de-DE, '10700.5' must still be read as 10700.5.
            Assert.Equal(10700.5, Read("7", "10700.5", "de-DE").LowFrequency);
        }

        [Fact]
        public void MasksOnOtherOrbitsOfOneBandDoNotOverlapWhateverTheSameIdHoldsForAnotherType()
        {
            // Builds an assigned mask of group 1 over one complete orbit, with OrbitalPlanes and
            // the orbit object set to agree.
            MaskItemDetailed Mask(int maskId, MaskType type, int orbit)
            {
                var orbitMask = new OrbitMask(maskId);
                orbitMask.AssignCompleteOrbit(orbit);
                var mask = new MaskItemDetailed { MaskID = maskId, Type = type, Assigned = true, OrbitalPlanes = orbitMask.Describe() };
                SetInternal(mask, "_grp_id", (int?)1);
                SetInternal(mask, "_mask_orbit", orbitMask);
                return mask;
            }
            // Group 1 has one down limit, 10700-12700, and all three masks fall under it through
            // _grp_id 1.
            Epfd.GlobalApplicableLimits = new List<Epfd.LimitTuple> { new Epfd.LimitTuple { grp_id = 1, direction = "down", grp_min = 10700, grp_max = 12700 } };
            // PFD mask 1 on orbit 1 and PFD mask 2 on orbit 2 share the band but not an orbit.
            // EIRP_SS mask 1 on orbit 2 shares an orbit with mask 2 and an id with PFD mask 1, but
            // its type differs from both.
            Epfd.MaskData = new List<MaskItemDetailed> { Mask(1, MaskType.EIRP_SS, 2), Mask(1, MaskType.PFD, 1), Mask(2, MaskType.PFD, 2) };
            try
            {
                // For this set the check must return false.
                Assert.False(Epfd.ValidateMultipleMasks(101, out _));
            }
            finally
            {
                Epfd.GlobalApplicableLimits = new List<Epfd.LimitTuple>();
                Epfd.MaskData = null;
            }
        }

        [Fact]
        public void ExceptTwoWayLeavesWhatOnlyOneSideHolds()
        {
            var list = new List<int> { 1, 2, 3 };

            // {1,2,3} against {2,3,4}: the shared 2 and 3 are removed and 4 is added, which
            // changes the list in place to {1,4}.
            list.ExceptTwoWay(new[] { 2, 3, 4 });

            Assert.Equal(new[] { 1, 4 }, list);
        }
    }
}

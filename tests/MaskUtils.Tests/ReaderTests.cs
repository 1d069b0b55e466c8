/*
 * Writes mask files through MaskFiles, reads them back with each of the three readers, and checks
 * the header fields plus one lookup per mask; a theory then checks that the PFD table kind follows
 * b_name.
 */
using System.Collections.Generic;
using Xunit;

namespace MaskUtils.Tests
{
    public class ReaderTests
    {
        [Fact]
        public void ReadEirpEsMaskFile_ReadsHeadAndLooksUp()
        {
            MaskEIRPEarth mask = MaskFiles.EsMask();

            Assert.Equal(7, mask.maskID);
            Assert.Equal(3, mask.ES_ID);
            // refbw_khz 0 falls back to 40
            Assert.Equal(40, mask.refBW);
            // Row -10 has points (0,50) and (10,30), so at 4 the value is 50 - 0.4 × 20 = 42.
            Assert.Equal(42, mask.GetEIRP(-10, 4), 9);
        }

        [Fact]
        public void ReadEIRPSSMaskFile_ReadsHeadAndLooksUp()
        {
            xml_EIRPSS xml = new xml_EIRPSS { ntc_id = 1, eirp_mask_ss = new xml_EIRPSS_head { mask_id = 8, refbw_khz = 1000, by_a = MaskFiles.EirpRows() } };
            MaskEIRPSpace mask = MaskFiles.Read(xml, MaskUtils.ReadEIRPSSMaskFile);

            Assert.Equal(8, mask.maskID);
            Assert.Equal(1000, mask.refBW);
            // Row 20 has points (5,35) and (25,15); 15 lies halfway between them, giving 25.
            Assert.Equal(25, mask.GetEIRP(20, 15), 9);
        }

        [Fact]
        public void ReadPFDMaskFile_ReadsHeadAndLooksUp()
        {
            MaskPFD mask = MaskFiles.PfdMask(MaskStrings.XDeltaName());

            Assert.Equal(9, mask.maskID);
            // The file was written with refbw_khz 4, so there is no fallback here.
            Assert.Equal(4, mask.refBW);
            Assert.Equal(MaskPFDType.XDelta, mask.type);
            // On latitude row 0 the value is -150 + c - b/2, so b -5 and c 5 give -150 + 5 + 2.5 =
            // -142.5.
            Assert.Equal(-142.5, mask.GetPFD(0, -5, 5), 9);
        }

        /// <summary>
        /// The table kind comes from b_name; a name that matches none stays AlphaDelta.
        /// </summary>
        [Theory]
        [InlineData(0, MaskPFDType.AlphaDelta)]
        [InlineData(1, MaskPFDType.XDelta)]
        [InlineData(2, MaskPFDType.AzEl)]
        [InlineData(3, MaskPFDType.AlphaDelta)]
        public void ReadPFDMaskFile_TypeFromBName(int name, MaskPFDType expected)
        {
            // "other" matches no known name and takes the AlphaDelta kind, the same as the
            // AlphaDelta name itself.
            string[] names = { MaskStrings.AlphaDeltaName(), MaskStrings.XDeltaName(), MaskStrings.AzElName(), "other" };

            Assert.Equal(expected, MaskFiles.PfdMask(names[name]).type);
        }
    }
}

/*
 * Simple record of a mask's identity and type, with an optional frequency range in FreqMin and
 * FreqMax.
 */
namespace EPFDPrepare
{
    public class MaskItem
    {
        public int NoticeId { get; set; }
        public int MaskId { get; set; }
        public string SatelliteName { get; set; }
        public string MaskType { get; set; }
        public string TypeOfPfdMask { get; set; }
        public double? FreqMin { get; set; }
        public double? FreqMax { get; set; }

    }
}

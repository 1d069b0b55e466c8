/*
 * Three enums; only stEpfdStatus fixes its values: zero for okay, negatives for the EC members,
 * and a positive value for the WC member.
 */
namespace EPFDPrepare
{
    public enum stEpfdStatus : int
    {
        EPFD_OKAY = 0,
        EPFD_EC_UNKNOWN = -1,
        EPFD_EC_MASK_XML = -2,
        EPFD_EC_XML = -3,
        EPFD_EC_STNCLS = -4,
        EPFD_WC_UNKNOWN = 1,
    }

    public enum MaskOperation
    {
        Extract,
        Store,
        Delete,
    }

    public enum MaskRecordType
    {
        Info,
        Lnk1,
        Lnk2,
        Lnk1Scen,
        Lnk2Scen,
    }
}

/*
 * Enumerations shared across the wrapper: request kinds, mask record target tables, mask
 * operations, and the status codes returned by the native mask library.
 */
namespace Dbax32wrapper
{
    public enum RequestType
    {
        IENumerableRead,
        NonQueryNoParam,
        WritePredefinedAssignments,
        WriteMaskInformation,
        WriteResultRecord,
        UpdateMethod,
        UpdateNonGeo,
        UpdateSatOper,
        UpdateElev,
        UpdateOrbits,
        MaskOperation
    }

    public enum MaskRecordType
    {
        Info,
        Lnk1,
        Lnk2
    }

    public enum MaskOperation
    {
        Extract, 
        Store,
        Delete
    }

    /// <summary>
    /// EPFD_OKAY is 0, the EC codes are negative, and EPFD_WC_UNKNOWN is 1; MaskOp starts from that
    /// value before any native call.
    /// </summary>
    public enum stEpfdStatus
    {
        EPFD_OKAY = 0,
        EPFD_EC_UNKNOWN = -1,
        EPFD_EC_MASK_XML = -2,
        EPFD_EC_XML = -3,
        EPFD_EC_STNCLS = -4,
        EPFD_WC_UNKNOWN = 1
    }
}

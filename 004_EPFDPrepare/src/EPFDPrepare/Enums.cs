namespace EPFDPrepare
{
    /// <summary>
    /// Values are fixed explicitly: zero is okay, the EC members are negative and the WC member
    /// positive. Keep the numbers if they are matched against codes returned from outside.
    /// </summary>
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

    /// <summary>
    /// Positional tab indexes, so they must follow the tab order in the view; inserting a tab
    /// shifts every later constant.
    /// </summary>
    public static class Tab
    {
        public const int Welcome = 0;
        public const int InputSRS = 1;
        public const int Import = 2;
        public const int SelectNoticeID = 3;
        public const int Link = 4;
        public const int Validation = 5;
        public const int Finish = 6;
        public const int ScenariosV10 = 7;
        public const int LinkV10 = 8;
        public const int ValidationV10 = 9;
    }

    /// <summary>
    /// Positional indexes like Tab; Overlap and Coverage come after Finish, so their numbers do not
    /// follow display order.
    /// </summary>
    public static class ValTab
    {
        public const int Start = 0;
        public const int Mask = 1;
        public const int Groups = 2;
        public const int Method = 3;
        public const int Density = 4;
        public const int SatOper = 5;
        public const int Orbit = 6;
        public const int Finish = 7;
        public const int Overlap = 8;
        public const int Coverage = 9;
    }

    public static class ImportWizardTab
    {
        public const int SelectSource = 0;
        public const int SelectOrbits = 1;
        public const int SelectGroups = 2;
        public const int SelectEarthStations = 3;
        public const int GenerateFromMasks = 4;
        public const int GenerateFromNotice = 5;
        public const int GenerateFromScenario = 6;
        public const int Finish = 7;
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

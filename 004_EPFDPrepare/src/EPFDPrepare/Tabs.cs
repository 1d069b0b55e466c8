/*
 * Integer constants that name positions in three separate sequences: Tab, ValTab and
 * ImportWizardTab each number theirs from 0 without gaps, so the same number recurs across the
 * classes and a value means something only together with its class.
 */
namespace EPFDPrepare
{
    public static class Tab
    {
        public const int Welcome = 0;
        public const int InputSRS = 1;
        public const int Import = 2;
        public const int SelectNoticeID = 3;
        public const int Link = 4;
        public const int Validation = 5;
        public const int Finish = 6;
        /// <summary>
        /// Values 7 to 9 come after Finish (6), so code that takes Finish as the highest value
        /// would miss ScenariosV10, LinkV10 and ValidationV10.
        /// </summary>
        public const int ScenariosV10 = 7;
        public const int LinkV10 = 8;
        public const int ValidationV10 = 9;
    }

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
}

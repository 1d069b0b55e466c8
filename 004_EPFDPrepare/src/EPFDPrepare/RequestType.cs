/*
 * Sixteen request kinds with no explicit values, so they number 0 to 15 in declaration order;
 * inserting or reordering members changes every later number.
 */
using System.Data.OleDb;
using System.Windows;
using System.Windows.Ink;
using MessageBox = System.Windows.MessageBox;

namespace EPFDPrepare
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
        MaskOperation,
        WriteEpfdParam,
        WriteEpfdFreq,
        WriteSatOperScen,
        DeleteScenario,
        UpdateOrbitsV10,
    }
}

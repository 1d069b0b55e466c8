/*
 * Deletes a file once other holders let go of it, and declares the enums for mask operations,
 * request kinds, mask record kinds and integer status codes. SafeDelete polls IsFileLocked, which
 * tests for a lock by trying to open the file exclusively.
 */
using System;
using System.IO;
using System.Threading;

namespace Dbax32wrapper
{
    public static class Dbax32wrapperUtils
    {
        public static void SafeDelete(string filename)
        {
            var fileInfo = new FileInfo(filename);

            // Try safe delete
            try
            {
                // Polls at most five times, one second apart, so a file that stays locked delays
                // the call by about five seconds. The delete is then tried anyway, and the loop
                // stops early if the file disappears.
                for (int i=0; File.Exists(filename) && IsFileLocked(fileInfo) && i<5; i++)
                {
                    Thread.Sleep(1000);
                }

                // Checked again because the file may have been removed while waiting. A delete
                // that still fails with IOException is only logged.
                if (File.Exists(filename)) fileInfo.Delete();

            }
            catch (IOException e)
            {
                Console.WriteLine(string.Format("File locked: {0}", e));
                return;
            }
        }

        private static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                // Opening for read and write with FileShare.None fails while any other handle is
                // open, and that failure is what marks the file as locked.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }
    }

    public enum MaskOperation
    {
        Extract,
        Store,
        Delete
    }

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
        UpdateOrbitsV10
    }
    public enum MaskRecordType
    {
        Info,
        Lnk1,
        Lnk2,
        Lnk1Scen,
        Lnk2Scen
    }

    public enum stEpfdStatus :int
    {
        EPFD_OKAY = 0,
        EPFD_WC_UNKNOWN = 1,
        EPFD_EC_UNKNOWN = -1,
        EPFD_EC_MASK_XML = -2,
        EPFD_EC_XML = -3,
        EPFD_EC_STNCLS = -4
    }
}

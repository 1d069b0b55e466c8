using System;
using System.IO;
using System.Threading;

namespace Dbax32wrapper
{
    public static class Dbax32wrapperUtils
    {
        /// <summary>
        /// Waits up to about five seconds for another process to release the file, then deletes it;
        /// an IOException is only logged, never rethrown.
        /// </summary>
        public static void SafeDelete(string filename)
        {
            var file = new FileInfo(filename);
            try
            {
                // Each try waits one second; at most 5 tries before deleting anyway.
                for (int i = 0; File.Exists(filename) && IsFileLocked(file) && i < 5; i++) Thread.Sleep(1000);
                if (File.Exists(filename)) file.Delete();
            } catch (IOException e)
            {
                Console.WriteLine($"File locked: {e}");
            }

        }
        /// <summary>
        /// Opens with exclusive access; any IOException counts as locked.
        /// </summary>
        private static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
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
}

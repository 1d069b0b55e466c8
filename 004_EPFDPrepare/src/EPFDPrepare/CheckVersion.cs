using System.IO;
using System.Reflection;

namespace EPFDPrepare
{
    /// <summary>
    /// Tells whether the version announcement was already shown for the running version. The last
    /// announced version is kept in a file beside the options file.
    /// </summary>
    public static class CheckVersion
    {
        public static bool Displayed { get; private set; }

        /// <summary>
        /// Sets Displayed and records the running version as announced, so the announcement is
        /// shown once per version.
        /// </summary>
        public static void Check()
        {
            string file = Path.Combine(Path.GetDirectoryName(MainWindow.OptionsFile), "version.txt");
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            Displayed = File.Exists(file) && File.ReadAllText(file).Trim() == version;
            if (!Displayed)
                File.WriteAllText(file, version);
        }
    }
}

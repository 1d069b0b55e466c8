using System.Reflection;

namespace EPFDPrepare
{
    /// <summary>
    /// What the version announcement shows: the version of the running program.
    /// </summary>
    public class WhatsNewAnnounceViewModel
    {
        public string Version { get; } = Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }
}

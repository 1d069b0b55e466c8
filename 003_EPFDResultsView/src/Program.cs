using System;
using System.Windows.Forms;

namespace EPFDResultsView
{
    static class Program
    {
        /// <summary>
        /// Starts the viewer. The first argument, if any, is the results database that Form1 opens.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}

using System.Drawing;

namespace EPFDResultsView.Properties
{
    /// <summary>
    /// Images of the form. AddTableHS1, the picture of the "open database" button, is a blank
    /// placeholder.
    /// </summary>
    internal static class Resources
    {
        static Bitmap addTableHS1;

        internal static Bitmap AddTableHS1
        {
            get
            {
                if (addTableHS1 == null)
                    addTableHS1 = new Bitmap(16, 16);
                return addTableHS1;
            }
        }
    }
}

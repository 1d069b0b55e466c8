/*
 * A plain data row holding a direction label and a minimum and maximum frequency, with settable
 * properties and an empty constructor.
 */
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;


namespace EPFDPrepare
{
    public class FreqRecordRow
    {
        public string Direction { get; set; }
        public double FreqMin { get; set; }
        public double FreqMax { get; set; }

        public FreqRecordRow(){}
    }
}

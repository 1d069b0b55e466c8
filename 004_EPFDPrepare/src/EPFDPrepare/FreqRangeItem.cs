/*
 * Describes a frequency range whose Color change raises PropertyChanged so bound views update,
 * while FreqMin, FreqMax and Direction alone decide equality and hashing.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace EPFDPrepare
{
	public class FreqRangeItem : System.ComponentModel.INotifyPropertyChanged
	{
		public double FreqMin { get; set; }
		public double FreqMax { get; set; }
		public string EmiRcp { get; set; }
		public string Direction { get; set; }

		/// <summary>
		/// Built from FreqMin and FreqMax, e.g. 10.7 and 12.75 give "10.7 - 12.75"; no change
		/// notice is raised for it.
		/// </summary>
		public string FreqRange
		{
			get
			{ return string.Format("{0} - {1}", FreqMin, FreqMax); }
		}
		private System.Windows.Media.Brush _color;
		public System.Windows.Media.Brush Color
		{
			get { return _color; }
			set { _color = value; NotifyPropertyChanged("Color"); }
		}

		/// <summary>
		/// EmiRcp and Color are ignored, so items differing only there count as equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			var item = obj as FreqRangeItem;
			return item != null &&
				   FreqMin == item.FreqMin &&
				   FreqMax == item.FreqMax &&
				   Direction == item.Direction;
		}

		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = -1386515486;
				hashCode = hashCode * -1521134295 + FreqMin.GetHashCode();
				hashCode = hashCode * -1521134295 + FreqMax.GetHashCode();
				// The default comparer hashes a null Direction without throwing.
				hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Direction);
				return hashCode;
			}
		}
		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

		}
	}
}

using System.Windows;
using System.Windows.Media;
using EPFDPrepare.Services;

namespace EPFDPrepare
{
	/// <summary>
	/// This class acts as a nested View Model for a single cell.
	/// It is used to control the binding of text, colours and weight on that cell.
	/// </summary>
	public class ItemVm 
	{ 
		private string _text;
		private bool _bold;
		private Color _background;
		private Color _foreground;
		private ViewModelBase _vm;

		public ItemVm(string text, Color fore, Color back, bool bold = false)
        {
			_text = text;
			_foreground = fore;
			_background = back;
			_bold = bold;

		}

		/// <summary>
		/// Setters on this class raise no change notice, so a bound cell shows a new value only
		/// after it is re-read.
		/// </summary>
		public string Text {
			set { if (value == _text) return; _text = value;  }
			get { return _text; }}

		public Color BackgroundColor {
			set { if (value == _background) return; _background = value; }
			get { return _background; }}
		public Color ForegroundColor {
			set { if (value == _foreground) return; _foreground = value; }
			get { return _foreground; }}

		/// <summary>
		/// Stored as a flag: any weight other than Bold reads back as Normal, e.g. SemiBold becomes
		/// Normal.
		/// </summary>
		public FontWeight Weight
        {
			get
            {
				return _bold ? FontWeights.Bold : FontWeights.Normal;
            }
			set
            {
				_bold = (value == FontWeights.Bold);
            }
        }

	}

}

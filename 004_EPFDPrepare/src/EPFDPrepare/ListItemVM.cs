/*
 * Holds the display text, colours and boldness for one list row. The class has no base type, so
 * its setters raise no change notifications, and a bound view will not see later updates.
 */
using System.Windows;
using System.Windows.Media;

namespace EPFDPrepare
{
	public class ListItemVM
	{
		private string _text;
		private bool _bold;
		private Color _background;
		private Color _foreground;

		public ListItemVM(string text, Color fore, Color back, bool bold)
		{
			_text = text;
			_foreground = fore;
			_background = back;
			_bold = bold;
		}

		public string Text
		{
			get { return _text; }
			set
			{
				if (value == _text)
					return;
				_text = value;
			}
		}

		public Color BackgroundColor
		{
			get { return _background; }
			set
			{
				if (value == _background)
					return;
				_background = value;
			}
		}

		public Color ForegroundColor
		{
			get { return _foreground; }
			set
			{
				if (value == _foreground)
					return;
				_foreground = value;
			}
		}

		public FontWeight Weight
		{
			get
			{
				if (_bold)
					return FontWeights.Bold;
				else
					return FontWeights.Normal;
			}
			// Only FontWeights.Bold sets the flag. Any other weight, such as SemiBold, is stored
			// as not bold and later reads back as Normal.
			set
			{
				_bold = (value == FontWeights.Bold) ? true : false;
			}
		}
	}
}

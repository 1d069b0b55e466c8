/*
 * A named direction node with a list of group entries. Replacing Groups notifies; adding to the
 * existing list does not.
 */
using Services;
using System.Collections.Generic;

namespace EPFDPrepare
{
	public class TvDirection : ViewModelBase
	{
		private List<GroupTVItem> groups;

		public TvDirection(string name)
		{
			Direction = name;
			groups = new List<GroupTVItem>();
		}

		public List<GroupTVItem> Groups
		{
			get { return groups; }
			set
			{
				groups = value;
				OnPropertyChanged("Groups");
			}
		}

		public string Direction { get; set; }
	}
}

/*
 * Models one entry in a tree of groups. The entry is either a numbered group whose label shows a
 * frequency range, or a scenario band whose label shows the scenario and its range. Only GroupID,
 * Group and Direction raise property-change notifications when set; the scenario fields do not.
 */
using static EPFDPrepare.Epfd;
using Services;
using System;

namespace EPFDPrepare
{
	public class GroupTVItem : ViewModelBase
	{
		private int _groupID;
		private string _group;
		private string _direction;
		public string Direction
		{
			get { return _direction; }
			set
			{
				_direction = value;
				OnPropertyChanged("Direction");
			}
		}
		public string Group
		{
			get { return _group; }
			set
			{
				_group = value;
				OnPropertyChanged("Group");
			}
		}

		public int GroupID
		{
			get { return _groupID; }
			set
			{
				_groupID = value;
				OnPropertyChanged("GroupID");
			}
		}

		public Int16? ScenId { get; set; }
		public MaskType Type { get; set; }
		public Double FreqMin { get; set; }
		public Double FreqMax { get; set; }

		/// <summary>
		/// Sets only the label, ID and direction. min and max appear in the label text but are not
		/// stored in FreqMin/FreqMax, and ScenId stays null. For example, id 3, min 10.7 and max
		/// 12.75 give "3 (10.7 - 12.75)".
		/// </summary>
		public GroupTVItem(int id, string direction, double min, double max)
		{
			_groupID = id;
			_direction = direction;
			_group = string.Format("{0} ({1} - {2})", id, min, max);
		}
		public GroupTVItem(ScenarioBand b)
		{
			
			// Fields are assigned directly, so no notifications fire during construction, and
			// GroupID is -1 rather than a group number.
			_groupID = -1;
			ScenId = b.ScenId;
			Type = b.Type;
			FreqMin = b.FreqMin;
			FreqMax = b.FreqMax;
			_direction = b.Direction;
			_group = String.Format("Scenario {0} ({1}-{2})", b.ScenId, b.FreqMin, b.FreqMax);
		}
	}
}

/*
 * Holds one earth station row; Import and GroupID are settable anywhere, the other values only
 * within the assembly.
 */
namespace EPFDPrepare
{
	public class EarthStationItem
	{
		public bool Import { get; set; }
		public int GroupID { get; set; }
		public int SeqNo { get; internal set; }
		public string StnName { get; internal set; }
		public float? Gain { get; internal set; }
		public string Type { get; internal set; }
		public int? NoiseTemp { get; internal set; }
		public string Description { get; internal set; }
	}
}

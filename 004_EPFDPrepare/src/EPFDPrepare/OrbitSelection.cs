namespace EPFDPrepare
{
	/// <summary>
	/// An orbital plane entry that can be checked in a list.
	/// </summary>
	public class OrbitSelection
	{
		internal int orb_id;

		public bool Checked { get; set; }

		public string OrbitID { get; set; }
	}
}

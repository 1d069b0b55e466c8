/*
 * Carries a single group ID for one list entry.
 */
namespace EPFDPrepare
{
	public class GroupListItem
	{
		public int GroupID { get; set; }
	}
}

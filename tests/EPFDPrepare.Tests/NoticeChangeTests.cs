/*
 * Builds a version 9 SRS database with notice 100 spread over five tables and a group of notice
 * 200, runs Operations.ChangeNotice to raise the id by 5 and set a new satellite name, then reads
 * the tables back with direct SQL to check that each moved row is the only one changed.
 */
using Xunit;

namespace EPFDPrepare.Tests
{
    /// <summary>A notice id changed in an SRS database (ChangeNtcID's Change → Operations.ChangeNotice).</summary>
    public class NoticeChangeTests
    {
        [Fact]
        public void NoticeGetsTheIncreasedIdAndTheNewSatelliteNameInEveryTableThatHoldsIt()
        {
            string db = Srs.V9();
            Srs.Exec(db, "INSERT INTO notice (ntc_id, adm) VALUES (100, 'F'); " +
                         "INSERT INTO com_el (ntc_id, sat_name) VALUES (100, 'OLD'); " +
                         "INSERT INTO non_geo (ntc_id, sat_name) VALUES (100, 'OLD'); " +
                         "INSERT INTO grp (grp_id, ntc_id) VALUES (1, 100); INSERT INTO grp (grp_id, ntc_id) VALUES (2, 200); " +
                         "INSERT INTO orbit (ntc_id, orb_id) VALUES (100, 1)");

            // The offset 5 turns id 100 into 105; the name holds an apostrophe, and the check
            // below expects it back unchanged.
            int tables = Operations.ChangeNotice(new WaitViewModel(), db, 100, 5, "NEW'SAT");

            // The return value counts the tables changed: notice, com_el, non_geo, grp and orbit,
            // five in all.
            Assert.Equal(5, tables);
            // The sum of the counts over all five tables must be zero, so no row keeps the old id.
            Assert.Equal(0L, Srs.Exec(db, "SELECT (SELECT COUNT(*) FROM notice WHERE ntc_id = 100) + (SELECT COUNT(*) FROM com_el WHERE ntc_id = 100) + " +
                                          "(SELECT COUNT(*) FROM non_geo WHERE ntc_id = 100) + (SELECT COUNT(*) FROM grp WHERE ntc_id = 100) + (SELECT COUNT(*) FROM orbit WHERE ntc_id = 100)"));
            // One concatenated string checks every moved row at once: the new name in both
            // sat_name tables, while adm 'F', group 1 and orbit 1 keep their values.
            Assert.Equal("NEW'SAT NEW'SAT F 1 1", Srs.Exec(db, "SELECT (SELECT sat_name FROM com_el WHERE ntc_id = 105) || ' ' || (SELECT sat_name FROM non_geo WHERE ntc_id = 105) || ' ' || " +
                                                            "(SELECT adm FROM notice WHERE ntc_id = 105) || ' ' || (SELECT grp_id FROM grp WHERE ntc_id = 105) || ' ' || (SELECT orb_id FROM orbit WHERE ntc_id = 105)"));
            // Group 2 belongs to notice 200 and must still point there, so only rows of notice 100
            // move.
            Assert.Equal(2L, Srs.Exec(db, "SELECT grp_id FROM grp WHERE ntc_id = 200"));
        }
    }
}

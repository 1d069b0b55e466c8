-- SNS v10 SRS database (ap4_v10.mdb): srs.sql, srs_common.sql, then this file. Scenarios live in
-- the wrapper's epfd_param, epfd_freq, sat_oper (scen_id) and mask_lnk1/2 (scen_id, e_as_id) tables.
ALTER TABLE orbit ADD COLUMN nbr_sat_pl INTEGER;
-- Links of operating-parameter masks (f_mask R), checked when non_geo.examset_type is E.
CREATE TABLE mask_lnk3 (
    ntc_id INTEGER, scen_id SMALLINT, seq_no SMALLINT, orb_id SMALLINT, sat_orb_id SMALLINT, mask_id INTEGER);
INSERT INTO sns_version (sns_ver) VALUES ('10.0');

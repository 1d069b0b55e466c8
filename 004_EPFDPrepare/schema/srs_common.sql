-- SRS database (SNS v9.1 and v10), extending 001_Dbax32wrapper/schema/srs.sql: the tables and
-- columns that EPFDPrepare's own SQL reads and copies besides those the wrapper writes. Followed by
-- srs_v9.sql or srs_v10.sql. Declared types give the column types the code reads: SMALLINT Int16,
-- INTEGER Int32, SINGLE Single, DOUBLE Double, DATETIME DateTime, TEXT/MEMO String.
-- Version of the database layout; one row, put in by srs_v9.sql or srs_v10.sql (DB.GetVersionDB).
CREATE TABLE sns_version (sns_ver TEXT);
-- Notice level (column lists: Epfd.SelectDBFieldsv10, Epfd.V9ToV10Fields).
CREATE TABLE notice (
    ntc_id INTEGER PRIMARY KEY, ntc_type TEXT, prov TEXT, act_code TEXT, adm TEXT, ntwk_org TEXT,
    tgt_ntc_id INTEGER, d_rcv DATETIME, ntf_rsn TEXT, st_cur TEXT);
CREATE TABLE com_el (
    ntc_id INTEGER PRIMARY KEY, sat_name TEXT, ntc_type TEXT, prov TEXT, act_code TEXT, adm TEXT,
    ntwk_org TEXT, tgt_ntc_id INTEGER, d_rcv DATETIME, ntf_rsn TEXT, st_cur TEXT);
ALTER TABLE non_geo ADD COLUMN sat_name TEXT;
ALTER TABLE non_geo ADD COLUMN ref_body TEXT;
ALTER TABLE non_geo ADD COLUMN nbr_sat_nh SMALLINT;
ALTER TABLE non_geo ADD COLUMN nbr_sat_sh SMALLINT;
ALTER TABLE non_geo ADD COLUMN nbr_plane SMALLINT;
ALTER TABLE non_geo ADD COLUMN f_sdm TEXT;
ALTER TABLE non_geo ADD COLUMN f_constell TEXT;
ALTER TABLE non_geo ADD COLUMN multi_config_type TEXT;
ALTER TABLE non_geo ADD COLUMN nbr_config SMALLINT;
ALTER TABLE non_geo ADD COLUMN examset_type TEXT;
-- Earth station notices (LES) and the GSO satellites they work with (Epfd.ImportLES).
CREATE TABLE e_stn (
    ntc_id INTEGER PRIMARY KEY, stn_name TEXT, long_deg SMALLINT, long_ew TEXT, long_min SMALLINT,
    long_sec SINGLE, lat_deg SMALLINT, lat_ns TEXT, lat_min SMALLINT, lat_sec SINGLE, sat_name TEXT,
    long_nom SINGLE, attch_hor TEXT, elev_min SINGLE, elev_max SINGLE, azm_fr SINGLE, azm_to SINGLE,
    ant_alt SINGLE, long_dec DOUBLE, lat_dec DOUBLE);
CREATE TABLE e_ant (ntc_id INTEGER);
CREATE TABLE geo (sat_name TEXT PRIMARY KEY);
-- Group level.
ALTER TABLE grp ADD COLUMN act_code TEXT;
ALTER TABLE grp ADD COLUMN adm_resp TEXT;
ALTER TABLE grp ADD COLUMN d_inuse DATETIME;
ALTER TABLE grp ADD COLUMN noise_t INTEGER;
ALTER TABLE grp ADD COLUMN op_agcy SMALLINT;
ALTER TABLE grp ADD COLUMN polar_type TEXT;
ALTER TABLE grp ADD COLUMN polar_ang SINGLE;
ALTER TABLE grp ADD COLUMN prd_valid SMALLINT;
ALTER TABLE grp ADD COLUMN remark TEXT;
ALTER TABLE grp ADD COLUMN tgt_grp_id INTEGER;
ALTER TABLE grp ADD COLUMN pwr_max SINGLE;
ALTER TABLE grp ADD COLUMN bdwdth_aggr INTEGER;
ALTER TABLE grp ADD COLUMN area_no SMALLINT;
ALTER TABLE grp ADD COLUMN observ_cls TEXT;
ALTER TABLE grp ADD COLUMN st_cur TEXT;
ALTER TABLE grp ADD COLUMN fdg_plan TEXT;
ALTER TABLE grp ADD COLUMN fdg_tex TEXT;
ALTER TABLE grp ADD COLUMN fdg_observ TEXT;
ALTER TABLE grp ADD COLUMN comment TEXT;
ALTER TABLE grp ADD COLUMN prov TEXT;
ALTER TABLE grp ADD COLUMN f_no_intfr TEXT;
ALTER TABLE grp ADD COLUMN d_rcv_start DATETIME;
ALTER TABLE grp ADD COLUMN d_reg_limit DATETIME;
ALTER TABLE grp ADD COLUMN f_biu TEXT;
ALTER TABLE grp ADD COLUMN f_fdg_reqd TEXT;
-- Associated earth stations: gain, noise_t (v9 earth station choice), long_dec, lat_dec (v10).
ALTER TABLE e_as_stn ADD COLUMN gain SINGLE;
ALTER TABLE e_as_stn ADD COLUMN noise_t INTEGER;
ALTER TABLE e_as_stn ADD COLUMN long_dec DOUBLE;
ALTER TABLE e_as_stn ADD COLUMN lat_dec DOUBLE;
-- Orbit level (column list: Epfd.SelectoDBOrbitsFieldsv10; nbr_sat_pl is in srs_v9/srs_v10.sql).
ALTER TABLE orbit ADD COLUMN right_asc SINGLE;
ALTER TABLE orbit ADD COLUMN inclin_ang SINGLE;
ALTER TABLE orbit ADD COLUMN prd_ddd SMALLINT;
ALTER TABLE orbit ADD COLUMN prd_hh SMALLINT;
ALTER TABLE orbit ADD COLUMN prd_mm SMALLINT;
ALTER TABLE orbit ADD COLUMN perig_arg SINGLE;
ALTER TABLE orbit ADD COLUMN f_stn_keep TEXT;
ALTER TABLE orbit ADD COLUMN rpt_prd_dd SMALLINT;
ALTER TABLE orbit ADD COLUMN rpt_prd_hh SMALLINT;
ALTER TABLE orbit ADD COLUMN rpt_prd_mm SMALLINT;
ALTER TABLE orbit ADD COLUMN rpt_prd_ss SMALLINT;
ALTER TABLE orbit ADD COLUMN f_precess TEXT;
ALTER TABLE orbit ADD COLUMN precession SINGLE;
ALTER TABLE orbit ADD COLUMN long_asc SINGLE;
ALTER TABLE orbit ADD COLUMN keep_rnge SINGLE;
ALTER TABLE orbit ADD COLUMN act_code TEXT;
CREATE TABLE phase (
    ntc_id INTEGER, orb_id SMALLINT, orb_sat_id SMALLINT, phase_ang SINGLE, act_code TEXT,
    PRIMARY KEY (ntc_id, orb_id, orb_sat_id));
-- EPFD masks embedded in the database at capture: content is a base64 zip holding one mask XML.
CREATE TABLE epfd_mask_tmp (ntc_id INTEGER, seq_no INTEGER, content MEMO, PRIMARY KEY (ntc_id, seq_no));

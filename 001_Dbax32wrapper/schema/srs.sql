-- SRS database: the tables that Dbax32wrapper writes (an .mdb here is an SQLite file; declared
-- types give the column types that the code reads: SMALLINT Int16, INTEGER Int32, SINGLE Single,
-- DOUBLE Double, DATETIME DateTime, TEXT String).
CREATE TABLE grp (
    grp_id INTEGER PRIMARY KEY, ntc_id INTEGER, beam_name TEXT, emi_rcp TEXT, d_rcv DATETIME,
    d_prot_eff DATETIME, fdg_reg TEXT, freq_min DOUBLE, freq_max DOUBLE, bdwdth INTEGER, elev_min SINGLE);
CREATE TABLE freq (
    grp_id INTEGER, ntc_id INTEGER, beam_name TEXT, emi_rcp TEXT, seq_no INTEGER, d_prot_eff DATETIME,
    fdg_reg TEXT, freq_sym TEXT, freq_mhz DOUBLE, freq_assgn DOUBLE, freq_min DOUBLE, freq_max DOUBLE,
    bdwdth INTEGER, PRIMARY KEY (grp_id, seq_no));
CREATE TABLE srv_cls (grp_id INTEGER, seq_no INTEGER, stn_cls TEXT, nat_srv TEXT, PRIMARY KEY (grp_id, seq_no));
CREATE TABLE e_as_stn (grp_id INTEGER, seq_no SMALLINT, e_as_id INTEGER, stn_name TEXT, stn_type TEXT, PRIMARY KEY (grp_id, seq_no));
CREATE TABLE non_geo (
    ntc_id INTEGER PRIMARY KEY, nbr_sat_td SMALLINT, avg_dist SINGLE, density DOUBLE, f_x_zone TEXT, x_zone SINGLE);
CREATE TABLE sat_oper (ntc_id INTEGER, scen_id SMALLINT, lat_fr SINGLE, lat_to SINGLE, nbr_op_sat SMALLINT);
CREATE TABLE orbit (
    ntc_id INTEGER, orb_id SMALLINT, apog DOUBLE, apog_exp SMALLINT, perig DOUBLE, perig_exp SMALLINT,
    op_ht DOUBLE, op_ht_exp SMALLINT, apog_km DOUBLE, perig_km DOUBLE, op_ht_km DOUBLE, PRIMARY KEY (ntc_id, orb_id));
CREATE TABLE epfd_param (
    ntc_id INTEGER, scen_id SMALLINT, scen_name TEXT, nbr_sat_td INTEGER, density DOUBLE, avg_dist SINGLE,
    f_x_zone TEXT, x_zone SINGLE, elev_min SINGLE, PRIMARY KEY (ntc_id, scen_id));
CREATE TABLE epfd_freq (
    ntc_id INTEGER, scen_id SMALLINT, seq_no SMALLINT, emi_rcp TEXT, freq_min DOUBLE, freq_max DOUBLE,
    PRIMARY KEY (ntc_id, scen_id, seq_no));
CREATE TABLE mask_info (
    ntc_id INTEGER, mask_id INTEGER, freq_min DOUBLE, freq_max DOUBLE, f_mask TEXT, f_mask_type TEXT,
    PRIMARY KEY (ntc_id, mask_id));
CREATE TABLE mask_lnk1 (
    grp_id INTEGER, scen_id SMALLINT, seq_no SMALLINT, ntc_id INTEGER, orb_id SMALLINT, sat_orb_id SMALLINT, mask_id INTEGER);
CREATE TABLE mask_lnk2 (
    grp_id INTEGER, scen_id SMALLINT, seq_no SMALLINT, seq_e_as SMALLINT, e_as_id INTEGER, ntc_id INTEGER,
    orb_id SMALLINT, sat_orb_id SMALLINT, mask_id INTEGER);

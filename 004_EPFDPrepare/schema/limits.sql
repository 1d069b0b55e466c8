-- EPFD limits database (EPFD_limits_RES85_WRC23.mdb): one row per limit band. min and max are the
-- band edges in MHz; link_direction is up, down or is; rf_band_wdth is the reference bandwidth in
-- kHz; rr_reference names the provision (Article 22, No. 9.7A/9.7B); valid_from is the date the
-- limit applies from (null: always). Declared types give the column types the code reads.
CREATE TABLE epfd_limits (
    [min] DOUBLE, [max] DOUBLE, link_direction TEXT, rf_band_wdth INTEGER, rr_reference TEXT, valid_from DATETIME);

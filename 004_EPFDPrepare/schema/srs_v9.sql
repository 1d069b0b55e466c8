-- SNS v9.1 SRS database (srs_data_empty.mdb, ap4_v91.mdb): srs.sql, srs_common.sql, then this file.
ALTER TABLE orbit ADD COLUMN nbr_sat_pl SMALLINT;
INSERT INTO sns_version (sns_ver) VALUES ('9.1');

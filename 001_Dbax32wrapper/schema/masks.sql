-- Masks database: one mask XML file per (ntc_id, mask_id), kept by EpfdMasksApi (Store, Extract,
-- DeleteRecord); EPFDPrepare lists the masks from ntc_id, mask_id, sat_name, f_mask, f_mask_type.
-- Declared types give the column types that the code reads: INTEGER Int32, TEXT String.
CREATE TABLE masks (
    ntc_id INTEGER, mask_id INTEGER, sat_name TEXT, f_mask TEXT, f_mask_type TEXT, xml TEXT,
    PRIMARY KEY (ntc_id, mask_id));

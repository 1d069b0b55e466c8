-- Results database: the run record that Dbax32wrapper writes (WriteResultRecord); run_def_id is the
-- AutoNumber that "Select @@Identity" returns.
CREATE TABLE run_def (
    run_def_id INTEGER PRIMARY KEY AUTOINCREMENT, run_date_time DATETIME, ntc_id INTEGER, run_type TEXT,
    sw_name TEXT, srs_location TEXT, masks_location TEXT, epfd_limits_location TEXT, epfd_runs_location TEXT);

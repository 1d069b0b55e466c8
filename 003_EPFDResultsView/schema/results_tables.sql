-- Results database, extending 001_Dbax32wrapper/schema/results.sql (run_def): the tables the EPFD
-- engines fill for a run and the viewer (Result.cs) reads. result.run_id is run_def.run_def_id.
-- epfd_type is the link direction (down, up or is); freq_used and RefBW are in MHz.
CREATE TABLE result (
    result_id INTEGER PRIMARY KEY AUTOINCREMENT, run_id INTEGER, epfd_type TEXT, service TEXT,
    ex_ntc_id INTEGER, freq_used DOUBLE, RefBW DOUBLE, dish_size DOUBLE, beamwidth DOUBLE,
    gain_pattern TEXT, worst_es_lat DOUBLE, worst_es_long DOUBLE, worst_gso_long DOUBLE);
-- The CDF of a result: perc is the percentage of time the EPFD level epfd (dBW/m2 in RefBW) is
-- exceeded.
CREATE TABLE result_cdf (result_id INTEGER, epfd DOUBLE, perc DOUBLE);
-- The EPFD limit that applies to a result, as points of the same kind.
CREATE TABLE result_limit (result_id INTEGER, epfd DOUBLE, perc DOUBLE);

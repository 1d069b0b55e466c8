-- The bands of the EPFD limits of Article 22 of the Radio Regulations, loaded into
-- EPFD_limits_RES85_WRC23.mdb after limits.sql: one row per band and reference bandwidth of
-- Tables 22-1A to 22-1D (epfd down), 22-2 (epfd up) and 22-3 (epfd is). Band edges in MHz,
-- reference bandwidths in kHz. The Regions a table names for a band are noted beside its row.
INSERT INTO epfd_limits VALUES (10700, 11700, 'down', 40, 'Article 22, Table 22-1A', NULL);   -- all Regions
INSERT INTO epfd_limits VALUES (11700, 12200, 'down', 40, 'Article 22, Table 22-1A', NULL);   -- Region 2
INSERT INTO epfd_limits VALUES (12200, 12500, 'down', 40, 'Article 22, Table 22-1A', NULL);   -- Region 3
INSERT INTO epfd_limits VALUES (12500, 12750, 'down', 40, 'Article 22, Table 22-1A', NULL);   -- Regions 1 and 3
INSERT INTO epfd_limits VALUES (17800, 18600, 'down', 40, 'Article 22, Table 22-1B', NULL);
INSERT INTO epfd_limits VALUES (17800, 18600, 'down', 1000, 'Article 22, Table 22-1B', NULL);
INSERT INTO epfd_limits VALUES (19700, 20200, 'down', 40, 'Article 22, Table 22-1C', NULL);
INSERT INTO epfd_limits VALUES (19700, 20200, 'down', 1000, 'Article 22, Table 22-1C', NULL);
INSERT INTO epfd_limits VALUES (11700, 12500, 'down', 40, 'Article 22, Table 22-1D', NULL);   -- Region 1
INSERT INTO epfd_limits VALUES (11700, 12200, 'down', 40, 'Article 22, Table 22-1D', NULL);   -- Region 3
INSERT INTO epfd_limits VALUES (12500, 12750, 'down', 40, 'Article 22, Table 22-1D', NULL);   -- Region 3
INSERT INTO epfd_limits VALUES (12200, 12700, 'down', 40, 'Article 22, Table 22-1D', NULL);   -- Region 2
INSERT INTO epfd_limits VALUES (5925, 6725, 'up', 4, 'Article 22, Table 22-2', NULL);
INSERT INTO epfd_limits VALUES (12750, 13250, 'up', 40, 'Article 22, Table 22-2', NULL);
INSERT INTO epfd_limits VALUES (13750, 14500, 'up', 40, 'Article 22, Table 22-2', NULL);
INSERT INTO epfd_limits VALUES (17300, 18100, 'up', 40, 'Article 22, Table 22-2', NULL);      -- Regions 1 and 3
INSERT INTO epfd_limits VALUES (17800, 18100, 'up', 40, 'Article 22, Table 22-2', NULL);      -- Region 2
INSERT INTO epfd_limits VALUES (27500, 28600, 'up', 40, 'Article 22, Table 22-2', NULL);
INSERT INTO epfd_limits VALUES (29500, 30000, 'up', 40, 'Article 22, Table 22-2', NULL);
INSERT INTO epfd_limits VALUES (10700, 11700, 'is', 40, 'Article 22, Table 22-3', NULL);      -- Region 1
INSERT INTO epfd_limits VALUES (12500, 12750, 'is', 40, 'Article 22, Table 22-3', NULL);      -- Region 1
INSERT INTO epfd_limits VALUES (12700, 12750, 'is', 40, 'Article 22, Table 22-3', NULL);      -- Region 2
INSERT INTO epfd_limits VALUES (17800, 18400, 'is', 40, 'Article 22, Table 22-3', NULL);

-- Stand-in for Oracle's dictionary view ALL_TAB_COLUMNS, read by FabricaDeConexao.OraBulkInsert:
-- PostgreSQL's columns with upper-case table and column names and Oracle-style type names.
CREATE OR REPLACE VIEW all_tab_columns AS
SELECT upper(c.table_schema) AS owner,
       upper(c.table_name) AS table_name,
       upper(c.column_name) AS column_name,
       CASE
           WHEN c.data_type IN ('smallint', 'integer', 'bigint', 'numeric') THEN 'NUMBER'
           WHEN c.data_type IN ('real', 'double precision') THEN 'FLOAT'
           WHEN c.data_type = 'date' THEN 'DATE'
           WHEN c.data_type LIKE 'timestamp%' THEN 'TIMESTAMP'
           WHEN c.data_type = 'bytea' THEN 'RAW'
           ELSE upper(c.data_type)
       END AS data_type
FROM information_schema.columns c
WHERE c.table_schema NOT IN ('pg_catalog', 'information_schema');

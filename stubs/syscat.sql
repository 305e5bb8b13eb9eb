-- Catalog views for the PostgreSQL stand-in server: schema syscat with SYSCAT-style views over pg_catalog (user objects only).
CREATE SCHEMA IF NOT EXISTS syscat;
GRANT USAGE ON SCHEMA syscat TO PUBLIC;

CREATE OR REPLACE VIEW syscat.schemata AS
SELECT n.nspname AS schemaname, pg_get_userbyid(n.nspowner) AS owner
FROM pg_namespace n
WHERE n.nspname NOT IN ('pg_catalog', 'information_schema', 'syscat')
  AND n.nspname NOT LIKE 'pg\_toast%' AND n.nspname NOT LIKE 'pg\_temp%';

CREATE OR REPLACE VIEW syscat.tablespaces AS
SELECT spcname AS tbspace FROM pg_tablespace;

CREATE OR REPLACE VIEW syscat.tables AS
SELECT n.nspname AS tabschema, c.relname AS tabname,
       CASE WHEN c.relkind = 'v' THEN 'V' ELSE 'T' END AS type,
       COALESCE(t.spcname, 'pg_default') AS tbspace,
       obj_description(c.oid, 'pg_class') AS remarks
FROM pg_class c
JOIN pg_namespace n ON n.oid = c.relnamespace
LEFT JOIN pg_tablespace t ON t.oid = c.reltablespace
WHERE c.relkind IN ('r', 'p', 'v') AND n.nspname IN (SELECT schemaname FROM syscat.schemata);

CREATE OR REPLACE VIEW syscat.views AS
SELECT n.nspname AS viewschema, c.relname AS viewname,
       'CREATE VIEW "' || replace(n.nspname, '"', '""') || '"."' || replace(c.relname, '"', '""') || '" AS '
         || pg_get_viewdef(c.oid) AS text
FROM pg_class c
JOIN pg_namespace n ON n.oid = c.relnamespace
WHERE c.relkind = 'v' AND n.nspname IN (SELECT schemaname FROM syscat.schemata);

CREATE OR REPLACE VIEW syscat.columns AS
SELECT n.nspname AS tabschema, c.relname AS tabname, a.attname AS colname,
       (row_number() OVER (PARTITION BY a.attrelid ORDER BY a.attnum) - 1)::int AS colno,
       upper(t.typname) AS typename,
       CASE WHEN a.atttypmod > 0 AND t.typname = 'numeric' THEN (a.atttypmod - 4) >> 16
            WHEN a.atttypmod > 0 THEN a.atttypmod - 4
            ELSE a.attlen END AS length,
       CASE WHEN a.atttypmod > 0 AND t.typname = 'numeric' THEN (a.atttypmod - 4) & 65535 ELSE 0 END AS scale,
       CASE WHEN a.attnotnull THEN 'N' ELSE 'Y' END AS nulls
FROM pg_attribute a
JOIN pg_class c ON c.oid = a.attrelid
JOIN pg_namespace n ON n.oid = c.relnamespace
JOIN pg_type t ON t.oid = a.atttypid
WHERE a.attnum > 0 AND NOT a.attisdropped AND c.relkind IN ('r', 'p', 'v')
  AND n.nspname IN (SELECT schemaname FROM syscat.schemata);

CREATE OR REPLACE VIEW syscat.procedures AS
SELECT n.nspname AS procschema, p.proname AS procname, p.proname || '_' || p.oid AS specificname,
       pg_get_functiondef(p.oid) AS text
FROM pg_proc p
JOIN pg_namespace n ON n.oid = p.pronamespace
WHERE p.prokind = 'p' AND n.nspname IN (SELECT schemaname FROM syscat.schemata);

CREATE OR REPLACE VIEW syscat.functions AS
SELECT n.nspname AS funcschema, p.proname AS funcname, p.proname || '_' || p.oid AS specificname,
       pg_get_functiondef(p.oid) AS body
FROM pg_proc p
JOIN pg_namespace n ON n.oid = p.pronamespace
WHERE p.prokind = 'f' AND n.nspname IN (SELECT schemaname FROM syscat.schemata);

CREATE OR REPLACE VIEW syscat.indexes AS
SELECT n.nspname AS indschema, ic.relname AS indname, tn.nspname AS tabschema, tc.relname AS tabname,
       (SELECT string_agg('+' || a.attname, '' ORDER BY k.n)
        FROM unnest(i.indkey::int2[]) WITH ORDINALITY k(attnum, n)
        JOIN pg_attribute a ON a.attrelid = i.indrelid AND a.attnum = k.attnum) AS colnames,
       CASE WHEN i.indisprimary THEN 'P' WHEN i.indisunique THEN 'U' ELSE 'D' END AS uniquerule,
       pg_get_indexdef(i.indexrelid) AS text
FROM pg_index i
JOIN pg_class ic ON ic.oid = i.indexrelid
JOIN pg_namespace n ON n.oid = ic.relnamespace
JOIN pg_class tc ON tc.oid = i.indrelid
JOIN pg_namespace tn ON tn.oid = tc.relnamespace
WHERE tn.nspname IN (SELECT schemaname FROM syscat.schemata);

CREATE OR REPLACE VIEW syscat.triggers AS
SELECT n.nspname AS trigschema, t.tgname AS trigname, n.nspname AS tabschema, c.relname AS tabname,
       pg_get_triggerdef(t.oid) AS text
FROM pg_trigger t
JOIN pg_class c ON c.oid = t.tgrelid
JOIN pg_namespace n ON n.oid = c.relnamespace
WHERE NOT t.tgisinternal AND n.nspname IN (SELECT schemaname FROM syscat.schemata);

GRANT SELECT ON ALL TABLES IN SCHEMA syscat TO PUBLIC;

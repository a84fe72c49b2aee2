#!/usr/bin/env bash
# Starts PostgreSQL and makes database massun (role massun, schema massun) from db/schema.sql.
# With --fresh the database is dropped and made anew (the tests use that); without it the schema
# is loaded only when absent.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
service postgresql start >/dev/null
for i in $(seq 1 30); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done
psql_admin() { su postgres -c "psql -v ON_ERROR_STOP=1 -qAt $*"; }
if [ -z "$(psql_admin "-c \"SELECT 1 FROM pg_roles WHERE rolname='massun'\"")" ]; then
    psql_admin "-c \"CREATE ROLE massun LOGIN PASSWORD 'massun'\""
fi
if [ "${1:-}" = "--fresh" ]; then
    psql_admin "-c \"DROP DATABASE IF EXISTS massun WITH (FORCE)\""
fi
if [ -z "$(psql_admin "-c \"SELECT 1 FROM pg_database WHERE datname='massun'\"")" ]; then
    psql_admin "-c \"CREATE DATABASE massun OWNER massun\""
fi
export PGPASSWORD=massun
if [ -z "$(psql -h 127.0.0.1 -U massun -d massun -qAt -c "SELECT 1 FROM pg_namespace WHERE nspname='massun'")" ]; then
    psql -h 127.0.0.1 -U massun -d massun -v ON_ERROR_STOP=1 -q -f "$here/schema.sql"
fi

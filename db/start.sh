#!/usr/bin/env bash
# Starts the local PostgreSQL (installing Debian's postgresql where it is missing) and makes a fresh
# database "jaldero" from db/schema.sql, owned by the login role that the default connection string uses.
set -e
cd "$(dirname "$0")"
if ! command -v pg_lsclusters >/dev/null || [ -z "$(pg_lsclusters -h)" ]; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
read -r version cluster status <<< "$(pg_lsclusters -h | head -n 1 | awk '{print $1, $2, $4}')"
[ "$status" = online ] || pg_ctlcluster "$version" "$cluster" start
runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 <<'SQL'
drop database if exists jaldero with (force);
drop role if exists jaldero;
create role jaldero login password 'jaldero';
create database jaldero owner jaldero;
SQL
PGPASSWORD=jaldero psql -h localhost -U jaldero -d jaldero -q -v ON_ERROR_STOP=1 -f schema.sql

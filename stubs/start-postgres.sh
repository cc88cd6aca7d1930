#!/usr/bin/env bash
# Stand-in support: starts the PostgreSQL server that stands in for SQL Server and creates the role
# the tests and the example connect as (the current user, over the local socket). Safe to run twice.
set -euo pipefail
if ! command -v pg_ctlcluster >/dev/null || [ ! -x /usr/lib/postgresql/15/bin/postgres ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql-15 >/dev/null
fi
[ -d /etc/postgresql/15/main ] || pg_createcluster 15 main >/dev/null
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start
role="$(id -un)"
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_roles WHERE rolname = '$role'\"" | grep -q 1 \
    || su postgres -c "psql -qc 'CREATE ROLE \"$role\" SUPERUSER LOGIN'"

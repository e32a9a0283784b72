#!/usr/bin/env bash
# Stand-in for the SQL Server that the code names: a local PostgreSQL server.
# Installs Debian's postgresql where missing, starts its cluster and gives the
# postgres role the password "postgres" for TCP connections on localhost.
set -euo pipefail
if ! command -v pg_lsclusters >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
cluster=$(pg_lsclusters --no-header | head -1)
if [ -z "$cluster" ]; then
  pg_createcluster "$(ls /usr/lib/postgresql | sort -n | tail -1)" main
  cluster=$(pg_lsclusters --no-header | head -1)
fi
read -r version name port status _ <<<"$cluster"
[ "$status" = online ] || pg_ctlcluster "$version" "$name" start
for _ in $(seq 30); do pg_isready -q -p "$port" && break; sleep 1; done
su postgres -c "psql -q -p $port -c \"ALTER USER postgres PASSWORD 'postgres'\""

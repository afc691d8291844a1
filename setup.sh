#!/usr/bin/env bash
# Installs what is missing (Mono, libgdiplus, PostgreSQL), starts the stand-in database and builds
# the whole solution.
set -euo pipefail
cd "$(dirname "$0")"

if ! dpkg -s mono-complete libgdiplus postgresql >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete libgdiplus postgresql
fi

# The stand-in for the host's SQL Server: the newest PostgreSQL installed, on this machine.
version=$(ls /usr/lib/postgresql | sort -n | tail -n 1)
pg_lsclusters -h | grep -q "^$version main" || pg_createcluster "$version" main
# A server killed without a shutdown can leave its socket's lock file behind, naming a process that
# is gone or a zombie, and the server then refuses to start. pg_lsclusters counts a zombie as down
# (its command line is empty), and while the cluster is down, nothing holds that file.
read -r port status < <(pg_lsclusters -h | awk -v v="$version" '$1 == v && $2 == "main" { print $3, $4 }')
if [[ $status != online* ]]; then
    rm -f "/var/run/postgresql/.s.PGSQL.$port.lock"
    pg_ctlcluster "$version" main start
fi
su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname = 'ixdalin'\"" | grep -q 1 ||
    su postgres -c "psql -c \"CREATE ROLE ixdalin LOGIN PASSWORD 'ixdalin'\""
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = 'ixdalin'\"" | grep -q 1 ||
    su postgres -c "createdb -O ixdalin ixdalin"

dotnet build IxdalinObjectSearch.slnx

#!/usr/bin/env bash
# Stand-in for SQL Server: starts MariaDB on 127.0.0.1:3306 without systemd (data in .mariadb/
# at the top of the checkout) and loads stubs/db/schema.sql afresh.
set -e
here=$(cd "$(dirname "$0")" && pwd)
data="$here/../../.mariadb"
mkdir -p "$data"
data=$(cd "$data" && pwd)
sock="$data/mysqld.sock"
if ! mariadb-admin --socket="$sock" ping >/dev/null 2>&1; then
    [ -d "$data/mysql" ] || mariadb-install-db --no-defaults --user=root --datadir="$data" >/dev/null
    nohup mariadbd --no-defaults --user=root --datadir="$data" --socket="$sock" --port=3306 \
        --bind-address=127.0.0.1 --skip-name-resolve --lower-case-table-names=0 \
        --pid-file="$data/mariadbd.pid" >"$data/mariadbd.log" 2>&1 &
    for i in $(seq 60); do
        mariadb-admin --socket="$sock" ping >/dev/null 2>&1 && break
        sleep 0.5
    done
fi
mariadb --socket="$sock" -uroot < "$here/schema.sql"
echo "MariaDB up on 127.0.0.1:3306, schema loaded"

#!/usr/bin/env bash
# Stand-in for SQL Server and MS Access: a private MariaDB on 127.0.0.1 with sql_mode=MSSQL.
# It makes one database for each host (ofcache_sqlserver, ofcache_access), loads the schema of
# OfCacheLookup into both, adds the host functions that the given SQL calls and MariaDB lacks,
# and registers MariaDB Connector/ODBC with unixODBC under the hosts' driver names.
# User ofcache, password ofcache. Needs Debian's mariadb-server, unixodbc and odbc-mariadb.
set -e
here=$(cd "$(dirname "$0")" && pwd)
data=$here/.data
port=${OFCACHE_DB_PORT:-3306}
sql() { mariadb --no-defaults -S "$data/mysqld.sock" -uroot "$@"; }

if ! sql -e "SELECT 1" >/dev/null 2>&1; then
    [ -d "$data/mysql" ] || mariadb-install-db --no-defaults --datadir="$data" --user=root \
        --auth-root-authentication-method=normal >/dev/null
    nohup mariadbd --no-defaults --datadir="$data" --user=root --bind-address=127.0.0.1 --port="$port" \
        --socket="$data/mysqld.sock" --sql-mode=MSSQL >"$data/mariadbd.log" 2>&1 &
    for _ in $(seq 60); do sql -e "SELECT 1" >/dev/null 2>&1 && break; sleep 1; done
fi

# Without the anonymous users of a new data folder, ofcache can log in from 127.0.0.1.
sql -e "DROP USER IF EXISTS ''@localhost, ''@'$(hostname)'; CREATE USER IF NOT EXISTS ofcache IDENTIFIED BY 'ofcache'"
for db in ofcache_sqlserver ofcache_access; do
    if ! sql -e "USE $db" 2>/dev/null; then
        sql -e "CREATE DATABASE $db; GRANT ALL ON $db.* TO ofcache"
        sql "$db" < "$here/../../OfCacheLookup/schema.sql"
    fi
    # LEN as both hosts define it: the length without trailing spaces.
    sql "$db" -e "CREATE OR REPLACE FUNCTION LEN(text VARCHAR(255)) RETURNS INT DETERMINISTIC RETURN CHAR_LENGTH(RTRIM(text))"
done
# SQL Server's STR(number, length, decimals): right-aligned in length characters, stars when too long.
sql ofcache_sqlserver -e "CREATE OR REPLACE FUNCTION STR(num DOUBLE, width INT, places INT) RETURNS VARCHAR(64) DETERMINISTIC
    RETURN IF(CHAR_LENGTH(REPLACE(FORMAT(num, places), ',', '')) > width, REPEAT('*', width), LPAD(REPLACE(FORMAT(num, places), ',', ''), width, ' '))"
# Access's STR(number): a leading space holds the sign of a positive number.
sql ofcache_access -e "CREATE OR REPLACE FUNCTION STR(num DOUBLE) RETURNS VARCHAR(64) DETERMINISTIC
    RETURN IF(num < 0, CONCAT(num), CONCAT(' ', num))"

driver=$(ls /usr/lib/*/odbc/libmaodbc.so | head -n 1)
for name in "SQL Server" "Microsoft Access Driver (*.mdb, *.accdb)"; do
    printf '[%s]\nDescription=MariaDB Connector/ODBC standing in\nDriver=%s\n' "$name" "$driver" | odbcinst -i -d -r >/dev/null
done
echo "database stand-in on 127.0.0.1:$port"

#!/usr/bin/env bash
# Installs the Debian packages the tests need, starts the stand-ins, builds everything and runs every test.
set -e
cd "$(dirname "$0")"
packages="mariadb-server unixodbc odbc-mariadb"
dpkg -s $packages >/dev/null 2>&1 || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $packages >/dev/null; }
bash stubs/db/start.sh
dotnet test Enterprise.slnx

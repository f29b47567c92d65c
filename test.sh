#!/usr/bin/env bash
# Installs the Debian packages the tests need, starts the stand-ins (database, registration site,
# a virtual display), builds everything and runs every test.
set -e
cd "$(dirname "$0")"
packages="mariadb-server unixodbc odbc-mariadb mono-devel xvfb xauth"
dpkg -s $packages >/dev/null 2>&1 || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $packages >/dev/null; }
bash stubs/db/start.sh
dotnet build Enterprise.slnx
export REGISTRATION_SITE_URL=http://127.0.0.1:8071/register REGISTRATION_SITE_RECORD=$PWD/stubs/RegistrationSite/registrations.txt
dotnet stubs/RegistrationSite/bin/Debug/net10.0/RegistrationSite.dll 8071 "$REGISTRATION_SITE_RECORD" &
trap "kill $!" EXIT
for _ in $(seq 30); do (exec 3<>/dev/tcp/127.0.0.1/8071) 2>/dev/null && break; sleep 1; done
xvfb-run -a dotnet test Enterprise.slnx --no-build

#!/usr/bin/env bash
# Installs what the program needs (Debian's packages, NuGet), builds it, starts MariaDB, the SQL
# Server stand-in (stubs/SqlServer), CUPS with a PDF printer and, with no display, Xvfb; then
#   bash run.sh start   writes the settings to the Mono registry and starts Query.exe under Mono
#   bash run.sh test    does the same for the database urls_test and runs the tests
# Run as root (apt-get, service). QUERY_SQL_PORT sets the stand-in's port (14330).
set -euo pipefail
trap 'echo "run.sh: failed at line $LINENO" >&2' ERR
cd "$(dirname "$0")"
mode=${1:-start}
port=${QUERY_SQL_PORT:-14330}
mkdir -p run

packages="mono-complete xvfb mariadb-server cups printer-driver-cups-pdf"
dpkg -s $packages >/dev/null 2>&1 || { apt-get update -qq; DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $packages >/dev/null; }

if [ -z "${DISPLAY:-}" ]; then
    export DISPLAY=:99
    # Xvfb writes the display number once it is ready, and ends at once if a live server holds :99
    # (a stale socket or lock left by a dead one is no server: Xvfb clears it and starts)
    read -r -t 30 _ < <(Xvfb :99 -displayfd 1 -screen 0 1280x1024x24 </dev/null 2>>run/xvfb.log) || true
fi

# Mono's print preview needs an installed printer
lpstat -r 2>/dev/null | grep -q "is running" || cupsd </dev/null >/dev/null 2>&1
for _ in $(seq 50); do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 0.2; done
lpstat -p PDF >/dev/null 2>&1 || { lpadmin -p PDF -v cups-pdf:/ -E -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd 2>/dev/null; lpadmin -d PDF; }

mysqladmin ping >/dev/null 2>&1 || service mariadb start </dev/null >/dev/null 2>&1
for database in urls urls_test; do
    mysql -u root -e "CREATE DATABASE IF NOT EXISTS $database; CREATE USER IF NOT EXISTS 'query'@'127.0.0.1' IDENTIFIED BY 'query'; GRANT ALL ON $database.* TO 'query'@'127.0.0.1';"
    mysql -u root "$database" < db/urls.sql
done

build() { dotnet build -nologo -v q --disable-build-servers "$1" >run/build.log || { cat run/build.log; exit 1; }; }
build stubs/SqlServer/SqlServer.csproj
if ! (echo >"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
    dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "$port" </dev/null >run/sqlserver.log 2>&1 &
    for _ in $(seq 50); do (echo >"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done
fi

# settings(registry folder, database, screenshots folder): HKLM\SOFTWARE\RC42369 for Mono
settings() {
    mkdir -p "$1/LocalMachine/software/rc42369" "$3"
    cat >"$1/LocalMachine/software/rc42369/values.xml" <<XML
<values>
<value name="ConnectionString"
type="string">Data Source=127.0.0.1,$port;Initial Catalog=$2;User ID=query;Password=query</value>
<value name="ScreenshotsFolder"
type="string">$3</value>
</values>
XML
    export MONO_REGISTRY_PATH=$1
}

if [ "$mode" = test ]; then
    build tests/Query.Tests.csproj
    settings "$PWD/run/test-registry" urls_test "$PWD/run/test-screenshots"
    export QUERY_TEST_DB="Server=127.0.0.1;Port=3306;User ID=query;Password=query;Database=urls_test"
    cd tests/bin/Debug/net48
    mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" Query.Tests.dll
else
    build src/Query.csproj
    settings "$PWD/run/registry" urls "$PWD/run/screenshots"
    exec mono src/bin/Debug/net48/Query.exe
fi

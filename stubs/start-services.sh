#!/bin/bash
# Starts the services a run needs (as root): PostgreSQL (role wm, database and schema created on
# the first run) and the application server stand-in (stubs/server, built beforehand with
# `dotnet build Taldaria.slnx`). Running it again leaves one server.
# Env WMSERVER_PORT / WMSERVER_DB choose another port / database (a private instance).
set -e
cd "$(dirname "$0")/.."
PORT=${WMSERVER_PORT:-9300}
DB=${WMSERVER_DB:-wmserver}
EXE=stubs/server/bin/Debug/wmserver.exe
LOG=/tmp/wmserver.log
[ "$PORT" = 9300 ] || LOG=/tmp/wmserver-$PORT.log

# --- PostgreSQL ---
VER=$(pg_lsclusters -h | awk 'NR==1 {print $1}')
if ! pg_lsclusters -h | awk '$2 == "main" {print $4}' | grep -q online; then
    pg_ctlcluster "$VER" main start
fi
for i in $(seq 30); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done
pgsql() { su postgres -c "psql -qtAc \"$1\""; }
if [ -z "$(pgsql "select 1 from pg_roles where rolname = 'wm'")" ]; then
    pgsql "create role wm login password 'wm'"
fi
if [ -z "$(pgsql "select 1 from pg_database where datname = '$DB'")" ]; then
    su postgres -c "createdb -O wm $DB"
    if ! PGPASSWORD=wm psql -h 127.0.0.1 -U wm -d "$DB" -v ON_ERROR_STOP=1 -q -f stubs/server/schema.sql; then
        su postgres -c "dropdb $DB"
        echo "schema.sql failed" >&2
        exit 1
    fi
fi

# --- server stand-in ---
answers() { (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; }
if ! answers; then
    if [ ! -f "$EXE" ]; then
        echo "$EXE not built: run dotnet build Taldaria.slnx first" >&2
        exit 1
    fi
    WMSERVER_PORT=$PORT WMSERVER_DB=$DB setsid nohup mono "$EXE" >"$LOG" 2>&1 </dev/null &
    for i in $(seq 30); do answers && break; sleep 1; done
    if ! answers; then
        echo "server did not start, see $LOG:" >&2
        tail -20 "$LOG" >&2
        exit 1
    fi
fi
echo "server on 127.0.0.1:$PORT (database $DB, log $LOG)"

# --- CUPS with the PDF printer (graphic printing and print preview) ---
pgrep -x cupsd >/dev/null || cupsd
for i in $(seq 20); do lpstat -r 2>/dev/null | grep -q "^scheduler is running" && break; sleep 0.5; done
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd -E 2>/dev/null
lpadmin -d PDF
echo "CUPS printer PDF (default)"

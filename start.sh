#!/bin/bash
# Starts everything: builds if needed, PostgreSQL, the server stand-in and CUPS
# (stubs/start-services.sh), then the client on the current DISPLAY. ATAPI_FIFO is the FIFO the
# TAPI stand-in reads caller numbers from (`echo 13800000000 > /tmp/wmclient.fifo` rings the line
# chosen in 来电设备).
set -e
cd "$(dirname "$0")"
EXE=wmclient/bin/Debug/wmclient.exe
if [ ! -f "$EXE" ] || [ ! -f stubs/server/bin/Debug/wmserver.exe ]; then
    flock /tmp/build.lock dotnet build Taldaria.slnx
fi
bash stubs/start-services.sh
export MONO_IOMAP=all
export ATAPI_FIFO="${ATAPI_FIFO:-/tmp/wmclient.fifo}"
[ -p "$ATAPI_FIFO" ] || mkfifo "$ATAPI_FIFO"
exec mono "$EXE"

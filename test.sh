#!/bin/bash
# Builds everything, starts the services the tests need (PostgreSQL, the server stand-in, CUPS)
# and runs every test under Xvfb. Ends with the line "N passed, N failed"; non-zero on a failure.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Taldaria.slnx
bash stubs/start-services.sh
RES=$(mktemp -d)
rc=0
xvfb-run -a dotnet test tests/Taldaria.Tests/Taldaria.Tests.csproj --no-build \
    --logger "trx;LogFileName=tests.trx" --results-directory "$RES" || rc=$?
counters=$(grep -o '<Counters [^>]*>' "$RES/tests.trx" 2>/dev/null || true)
passed=$(echo "$counters" | sed -n 's/.* passed="\([0-9]*\)".*/\1/p')
failed=$(echo "$counters" | sed -n 's/.* failed="\([0-9]*\)".*/\1/p')
if [ -z "$passed" ]; then passed=0; failed=1; rc=1; fi
echo "${passed} passed, ${failed} failed"
[ "$failed" = 0 ] || rc=1
exit $rc

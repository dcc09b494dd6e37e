#!/usr/bin/env bash
# Builds every project, then runs all the tests under Mono in a virtual display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Quarono.slnx
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
out=$(mktemp)
rc=0
MONO_IOMAP=all xvfb-run -a mono "$runner" tests/Quarono.Tests/bin/Debug/net48/Quarono.Tests.dll "$@" | tee "$out" || rc=$?
# The summary in the plain form: passed, failed, skipped.
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$out" |
  awk '{ print "tests: " $1-$2-$3-$4 " passed, " $2+$3 " failed, " $4 " skipped" }'
rm -f "$out"
exit $rc

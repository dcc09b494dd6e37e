#!/usr/bin/env bash
# Builds every project, then runs all the tests under Mono in a virtual display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Quarono.slnx
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
MONO_IOMAP=all xvfb-run -a mono "$runner" tests/Quarono.Tests/bin/Debug/net48/Quarono.Tests.dll "$@"

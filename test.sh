#!/usr/bin/env bash
# Sets up and builds (setup.sh), then runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
./setup.sh
dotnet test tests/Ixdalin.Tests/Ixdalin.Tests.csproj --no-build

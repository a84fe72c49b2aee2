#!/usr/bin/env bash
# The test command: missing Debian packages, a fresh database from db/schema.sql, every xunit test
# (they start the stand-ins in stubs/ they need), then tests/host_check.sh: the host started with
# start.sh and called over HTTP.
set -euo pipefail
cd "$(dirname "$0")/.."
bash install.sh
bash db/init.sh --fresh
dotnet test tests/Tests.csproj
bash tests/host_check.sh

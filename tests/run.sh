#!/usr/bin/env bash
# The test command: a fresh database from db/schema.sql, the stand-ins in stubs/, then every test.
set -euo pipefail
cd "$(dirname "$0")/.."
bash db/init.sh --fresh
dotnet test tests/Tests.csproj

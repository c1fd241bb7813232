#!/bin/bash
# Builds everything and runs all the tests (under Mono).
set -euo pipefail
cd "$(dirname "$0")"

dotnet build Calvero.Model923.Diagnostics.slnx
dotnet test Calvero.Model923.Diagnostics.slnx --no-build "$@"

#!/usr/bin/env bash
# Starts the page (bash start.sh), then runs the tests against it.
set -euo pipefail
cd "$(dirname "$0")"
bash start.sh
dotnet test tests/PrintBill.Tests.csproj -nologo

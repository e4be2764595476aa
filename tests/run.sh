#!/usr/bin/env bash
# Builds the solution and runs every test.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet test MelveVo.Plugin.Feed.AutomaticUpdates.sln --logger "console;verbosity=normal"

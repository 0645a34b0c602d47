#!/usr/bin/env bash
# Builds the whole solution and runs every test under Mono, installing Mono first when it is absent.
set -uo pipefail
cd "$(dirname "$0")"

if ! command -v mono >/dev/null; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete >/dev/null || exit 1
fi

dotnet build Backend.slnx -nologo -v q || exit 1

packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
log=$(mktemp)
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/TELLERA.Tests.dll | tee "$log"
status=${PIPESTATUS[0]}
awk '/Total: /{ gsub(",", ""); for (i = 1; i < NF; i++) n[$i] += $(i + 1) }
     END { printf "%d passed, %d failed\n", n["Total:"] - n["Failed:"] - n["Skipped:"], n["Failed:"] + n["Errors:"] }' "$log"
rm -f "$log"
exit "$status"

#!/usr/bin/env bash
# Builds the whole solution and runs every test under Mono. Installs from Debian what is missing,
# starts the stand-in services on 127.0.0.1 and stops them at the end.
set -uo pipefail
cd "$(dirname "$0")"

missing=""
for need in mono:mono-complete xdg-open:xdg-utils curl:curl; do
  command -v "${need%%:*}" >/dev/null || missing="$missing ${need#*:}"
done
if [ -n "$missing" ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null || exit 1
fi

dotnet build Backend.slnx -nologo -v q || exit 1

pids=()
trap 'kill "${pids[@]}" 2>/dev/null' EXIT

# The sign-in services (Dropbox's and Google's), and the browser that follows their pages.
services=http://127.0.0.1:8790
mono stubs/CloudServices/bin/Debug/net48/CloudServices.exe --port 8790 --expires 2 --client backend-test:backend-secret >/dev/null &
pids+=($!)
export DROPBOX_AUTH_URL=$services/oauth2/authorize DROPBOX_TOKEN_URL=$services/oauth2/token
export GOOGLE_AUTH_URL=$services/oauth2/authorize GOOGLE_TOKEN_URL=$services/oauth2/token
export BROWSER=$PWD/stubs/browser/browser
until curl -s -o /dev/null $services/; do sleep 0.2; done

packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
log=$(mktemp)
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/TELLERA.Tests.dll | tee "$log"
status=${PIPESTATUS[0]}
awk '/Total: /{ gsub(",", ""); for (i = 1; i < NF; i++) n[$i] += $(i + 1) }
     END { printf "%d passed, %d failed\n", n["Total:"] - n["Failed:"] - n["Skipped:"], n["Failed:"] + n["Errors:"] }' "$log"
rm -f "$log"
exit "$status"

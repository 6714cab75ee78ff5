#!/usr/bin/env bash
# Builds everything, starts the update server (stubs/update-server) and runs all the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build
root=$(mktemp -d)
nginx -p "$root" -c "$PWD/stubs/update-server/nginx.conf" -e stderr &
pid=$!
trap 'kill $pid' EXIT
for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/9003) 2>/dev/null && break; sleep 0.1; done
export MONO_IOMAP=all UPDATE_SERVER_ROOT="$root"
# -noappdomain: unloading the test AppDomain can hang Mono (its timer thread is aborted mid-sort).
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Tests.dll -noappdomain

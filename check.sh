#!/usr/bin/env bash
# Installs what is missing (Mono, which runs the net48 tests), builds the program, its tests and
# the stand-in for the site's hosts, starts the stand-in on loopback, runs the tests and stops it.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel
fi
dotnet build stubs/SiteStandIn
dotnet build tests
dotnet stubs/SiteStandIn/bin/Debug/net10.0/SiteStandIn.dll --contentRoot "$PWD/stubs/SiteStandIn" > stubs/SiteStandIn/standin.log 2>&1 &
standin=$!
trap 'kill $standin 2>/dev/null || true' EXIT
for attempt in $(seq 60); do
    (echo > /dev/tcp/127.0.0.1/18080) 2>/dev/null && break
    sleep 0.5
done
dotnet test tests --no-build

#!/usr/bin/env bash
# Starts the app as on a phone: builds, starts the fleet server stand-in on loopback, points the
# app's base-address setting at it and launches the app on the device stand-in. Ctrl+C stops both.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build MideTec.sln -v q -nologo
port="${MIDETEC_PORT:-5080}"
dotnet stubs/FleetServer/bin/Debug/net10.0/FleetServer.dll --urls "http://127.0.0.1:$port" > fleet-server.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
MIDETEC_BASE_ADDRESS="http://127.0.0.1:$port/" dotnet stubs/Device/bin/Debug/net10.0/Device.dll

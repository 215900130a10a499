#!/usr/bin/env bash
# Starts the server replacement and the app of one brand on the console host:
#   bash stubs/start.sh <Origin|Nortara|SolneVia> [device folder] [port]
# The device folder (default device/<brand>) holds the app's settings, caches and files; remove it
# for a first launch. The server stops when the app ends; it keeps its sessions in the folder server
# beside the device folder (device/server), so a second start finds the device signed in.
set -euo pipefail
cd "$(dirname "$0")/.."
brand="${1:?brand: Origin, Nortara or SolneVia}"
device="${2:-device/$brand}"
port="${3:-5080}"
dotnet build Talreren.sln -nologo -v q > /dev/null
dotnet stubs/TalrerenServer/bin/Debug/net10.0/TalrerenServer.dll --urls "http://127.0.0.1:$port" --state "$(dirname "$device")/server" > /dev/null &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for i in $(seq 1 50); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done
dotnet stubs/Talreren.Host/bin/Debug/net10.0/Talreren.Host.dll "$brand" "$device" "http://127.0.0.1:$port/"

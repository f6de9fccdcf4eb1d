#!/usr/bin/env bash
# Runs the front plug-in (006) in the host stand-in under Mono, against the server stand-in on 127.0.0.1:5180
# holding a copy of server-data.json. Usage: bash stubs/FrontHost/run.sh [menu button caption]
# The fingerprint sensor is the folder $ZKFP_SCAN_FOLDER (default: a new one named SN-0001): an image file put
# there while the host runs is a finger on the sensor. Enter closes the host.
set -euo pipefail
cd "$(dirname "$0")/../.."
dotnet build stubs/FrontHost -nologo -v q
dotnet build stubs/BiometricServer -nologo -v q
work=$(mktemp -d)
cp stubs/FrontHost/server-data.json stubs/FrontHost/host.json "$work"
dotnet stubs/BiometricServer/bin/Debug/net10.0/BiometricServer.dll 5180 "$work/server-data.json" &
server=$!
trap 'kill $server' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/5180) 2>/dev/null; do sleep 0.2; done
export ZKFP_SCAN_FOLDER=${ZKFP_SCAN_FOLDER:-$work/SN-0001}
mkdir -p "$ZKFP_SCAN_FOLDER"
echo "sensor folder: $ZKFP_SCAN_FOLDER"
mono stubs/FrontHost/bin/Debug/net48/FrontHost.exe "$work/host.json" "$@"

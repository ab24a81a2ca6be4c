#!/bin/bash
# Starts the stand-ins in stubs/ (Directory web service, a station on the UDP protocol and one on
# the older TCP protocol with its voice port) and the client pointed at them; the stand-ins stop
# when the client exits. Arguments go to the client (e.g. rcforb://127.0.0.1:4525).
# Sign in with N0CALL / remote73 (stubs/Directory/users.txt). Logs: $LOGDIR.
cd "$(dirname "$0")"
BIN=bin
WEB_PORT=8765
LOGDIR=${LOGDIR:-/tmp/rcforb-standins}
mkdir -p "$LOGDIR"

for p in stubs/Directory/Directory.csproj stubs/Station/Station.csproj RCForbClient/RCForbClient.csproj; do
    exe=$BIN/$(basename "$p" .csproj).exe
    if [ ! -f "$exe" ] || [ -n "$(find "$(dirname "$p")" -name '*.cs' -newer "$exe" -not -path '*/obj/*' | head -1)" ]; then
        dotnet build -c Release "$p" >"$LOGDIR/build.log" 2>&1 || { echo "build of $p failed, see $LOGDIR/build.log"; exit 1; }
    fi
done

export MONO_IOMAP=all
export RALSAREX_WEB_BASE=http://127.0.0.1:$WEB_PORT
PIDS=""
trap 'kill $PIDS 2>/dev/null' EXIT
trap 'exit 130' INT TERM

mono $BIN/Directory.exe $WEB_PORT stubs/Directory >"$LOGDIR/directory.log" 2>&1 &
PIDS="$PIDS $!"
sleep 1
mono $BIN/Station.exe --protocol udp --port 4525 >"$LOGDIR/station-udp.log" 2>&1 &
PIDS="$PIDS $!"
# The stations are published one after the other, so that they keep their directory ids.
for i in $(seq 50); do grep -q "^publish:" "$LOGDIR/station-udp.log" && break; sleep 0.2; done
mono $BIN/Station.exe --protocol tcp --port 4526 --voice-port 4524 >"$LOGDIR/station-tcp.log" 2>&1 &
PIDS="$PIDS $!"
for i in $(seq 50); do grep -q "^publish:" "$LOGDIR/station-tcp.log" && break; sleep 0.2; done
echo "Directory $RALSAREX_WEB_BASE, stations on UDP 4525 and TCP 4526 (voice 4524); logs in $LOGDIR"

if [ -z "$DISPLAY" ]; then
    xvfb-run -a mono $BIN/RCForbClient.exe "$@"
else
    mono $BIN/RCForbClient.exe "$@"
fi

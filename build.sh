#!/usr/bin/env bash
# Installs what the build and tests need, builds the solution and runs the tests under Mono (Xvfb).
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || [ ! -e /usr/lib/libgdiplus.so ] || ! ls /usr/lib/*/libspeex.so.1 >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb xauth libgdiplus libspeex1
fi
export MONO_IOMAP=all
dotnet build RCForb.slnx -c Release -nologo -v q
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
cd bin/tests
# A private X server for the WinForms tests. Xvfb picks a display that is free here and
# names it once it accepts connections; xvfb-run would run the tests even when its server failed.
xdir=$(mktemp -d)
Xvfb -displayfd 3 -nolisten tcp -screen 0 1280x1024x24 3>"$xdir/display" 2>"$xdir/log" &
xvfb=$!
trap 'kill $xvfb 2>/dev/null; rm -rf "$xdir"' EXIT
for _ in $(seq 100); do [ -s "$xdir/display" ] && break; sleep 0.1; done
if [ ! -s "$xdir/display" ]; then cat "$xdir/log" >&2; echo "Xvfb did not start" >&2; exit 1; fi
export DISPLAY=:$(tr -d '[:space:]' <"$xdir/display")
set +e
mono "$runner" RalsaRex.Tests.dll -noshadow -parallel none "$@" | tee /tmp/xunit.out
rc=${PIPESTATUS[0]}
set -e
# The runner's closing summary as the plain line CI reads.
grep -E "^=== TEST EXECUTION SUMMARY ===" -A 20 /tmp/xunit.out | grep -oE "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+" | \
  awk -F'[:,] *' '{t+=$2; e+=$4; f+=$6} END {printf "%d passed, %d failed\n", t-e-f, e+f}'
exit $rc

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
set +e
xvfb-run -a mono "$runner" RalsaRex.Tests.dll -noshadow -parallel none "$@" | tee /tmp/xunit.out
rc=${PIPESTATUS[0]}
set -e
# The runner's closing summary as the plain line CI reads.
grep -E "^=== TEST EXECUTION SUMMARY ===" -A 20 /tmp/xunit.out | grep -oE "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+" | \
  awk -F'[:,] *' '{t+=$2; e+=$4; f+=$6} END {printf "%d passed, %d failed\n", t-e-f, e+f}'
exit $rc

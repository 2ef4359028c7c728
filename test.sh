#!/usr/bin/env bash
# Installs what is missing (Mono, Xvfb, libgdiplus), builds the library, the stand-ins, the tests and the example,
# and runs the tests under Mono inside a virtual X display. Ends with one line "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")"
if ! dpkg -s mono-complete xvfb libgdiplus gcc >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete xvfb libgdiplus gcc >/dev/null
fi
dotnet build tests -nologo -v q -clp:ErrorsOnly
dotnet build examples/SonarSettings -nologo -v q -clp:ErrorsOnly
gcc -shared -fPIC -o tests/bin/Debug/net48/libkernel32.so stubs/native/kernel32.c
out=tests/bin/Debug/net48
packages=$(dotnet nuget locals global-packages -l | sed "s/^global-packages: //")
runner="${packages%/}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
set +e
xvfb-run -a mono "$runner" "$out/Lornevia.CommonAndInterfaces.Utility.Tests.dll" -noshadow 2>&1 | tee /tmp/xunit-$$.log
set -e
totals=$(grep -E "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+" /tmp/xunit-$$.log | tail -1)
rm -f /tmp/xunit-$$.log
[ -n "$totals" ] || { echo "0 passed, 1 failed"; exit 1; }
read -r total errors failed skipped <<<"$(echo "$totals" | sed -E 's/.*Total: ([0-9]+), Errors: ([0-9]+), Failed: ([0-9]+), Skipped: ([0-9]+).*/\1 \2 \3 \4/')"
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
[ "$failed" -eq 0 ] && [ "$errors" -eq 0 ]

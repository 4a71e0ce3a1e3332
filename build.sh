#!/usr/bin/env bash
# Builds the native library, the program with its stand-ins and the tests, then runs the tests
# under Mono and closes with a line "N passed, N failed".
set -e -o pipefail
cd "$(dirname "$0")"
make -C stubs/LOCKetCore
dotnet build LOCKet.sln
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
status=0
mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
  tests/LOCKet.Tests/bin/Debug/net48/LOCKet.Tests.dll -noshadow | tee tests/LOCKet.Tests/bin/output.txt || status=$?
grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' tests/LOCKet.Tests/bin/output.txt |
  tail -n 1 | awk -F'[:,] *' '{ print $2 - $4 - $6 - $8 " passed, " $4 + $6 " failed, " $8 " skipped" }'
exit $status

#!/usr/bin/env bash
# Builds everything and runs the xunit tests under Mono and Xvfb (the README's test command).
set -uo pipefail
cd "$(dirname "$0")"
dotnet build DVBLinkForOutlook.slnx -nologo -v q -clp:ErrorsOnly || exit 1
export MONO_IOMAP=all
# The tests keep their settings, profile backup and logs in a home of their own.
testhome=$(mktemp -d)
HOME=$testhome xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe \
  tests/bin/Debug/net48/DVBLink_for_Outlook.Tests.dll -noshadow | tee "$testhome/xunit-out.txt"
rc=${PIPESTATUS[0]}
# The summary as a plain closing line: 'N passed, N failed'.
awk -F'[:,]' '/Total: /{printf "%d passed, %d failed, %d skipped\n", $2-$4-$6-$8, $4+$6, $8}' "$testhome/xunit-out.txt" | tail -1
exit $rc

#!/usr/bin/env bash
# Starts the program: the DVBLink server stand-in on 127.0.0.1 (port 8100, or $DVBLINK_PORT) and the
# Outlook stand-in with the add-in loaded, under Xvfb. Commands are read from standard input.
# Arguments are passed to the Outlook stand-in (e.g. --version 12.0 for the 2007 toolbars).
set -uo pipefail
cd "$(dirname "$0")"
dotnet build DVBLinkForOutlook.slnx -nologo -v q -clp:ErrorsOnly >&2 || exit 1
export MONO_IOMAP=all
mono stubs/DVBLinkServer/bin/Debug/net48/DVBLinkServer.exe "${DVBLINK_PORT:-8100}" >&2 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
sleep 1
xvfb-run -a mono stubs/OutlookHost/bin/Debug/net48/OutlookHost.exe "$@"

#!/usr/bin/env bash
# Starts the stand-in portal server (stubs/PortalServer) on 127.0.0.1:5080, then the launcher; when the
# launcher exits, the server is stopped too. Without a display the launcher runs under xvfb-run.
set -euo pipefail
cd "$(dirname "$0")"
need=()
command -v 7zz >/dev/null || command -v 7z >/dev/null || command -v 7za >/dev/null || need+=(7zip)
command -v xdg-mime >/dev/null || need+=(xdg-utils)
command -v aplay >/dev/null || need+=(alsa-utils)
command -v curl >/dev/null || need+=(curl)
[ -n "${DISPLAY:-}" ] || command -v xvfb-run >/dev/null || need+=(xvfb xauth)
if [ ${#need[@]} -gt 0 ]; then apt-get update -qq && apt-get install -y -qq "${need[@]}" >/dev/null; fi
dotnet build -v q --nologo "-clp:ErrorsOnly;NoSummary" TalroRio/TalroRio.Horizon.Client.Desktop.csproj
dotnet build -v q --nologo "-clp:ErrorsOnly;NoSummary" stubs/PortalServer/PortalServer.csproj
dotnet stubs/PortalServer/bin/Debug/net10.0/PortalServer.dll --port 5080 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until curl -sf http://127.0.0.1:5080/softinfo.txt >/dev/null; do sleep 0.5; done
launcher=TalroRio/bin/Debug/net10.0/TalroRio.Horizon.Client.Desktop
if [ -n "${DISPLAY:-}" ]; then "$launcher" "$@"; else xvfb-run -a -s "-screen 0 1600x1000x24" "$launcher" "$@"; fi

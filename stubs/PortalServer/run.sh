#!/bin/sh
# Starts the stand-in portal server (Program.cs): installs 7-Zip where missing, builds, then runs in the foreground.
# Arguments go to the server, e.g. --port 5080 --gameport 5816. Stop it with Ctrl+C or kill <its pid>.
set -e
cd "$(dirname "$0")"
{ command -v 7z || command -v 7zz || command -v 7za || { apt-get update && apt-get install -y 7zip || apt-get install -y p7zip-full; }; } >/dev/null
dotnet build -v q --nologo PortalServer.csproj >/dev/null
exec dotnet bin/Debug/net10.0/PortalServer.dll "$@"

#!/usr/bin/env bash
# The start here: builds, starts the stand-in servers (stubs/Servers, port 5100) and the Host
# (stubs/Host, port 5000; the Windows head's stand-in) with the settings that point the app at
# the stand-ins, under xvfb-run for the add-account browser. Open the printed URL in a browser.
#   bash stubs/start.sh [HOST_PORT] [SERVERS_PORT]
set -euo pipefail
cd "$(dirname "$0")/.."
port=${1:-5000}
servers=${2:-5100}
url="http://127.0.0.1:$servers/"

dotnet build stubs/Host/Host.csproj -v q -nologo
dotnet build stubs/Servers/Servers.csproj -v q -nologo
export PLAYWRIGHT_BROWSERS_PATH=${PLAYWRIGHT_BROWSERS_PATH:-$HOME/.cache/ms-playwright}
export PLAYWRIGHT_SKIP_BROWSER_GC=1
sh stubs/playwright-browsers.sh >/dev/null

dotnet run --no-build --project stubs/Servers -- --port "$servers" &
trap 'kill $! 2>/dev/null' EXIT
PINTEREST_URL="$url" \
VELVOTIA_API_URL="${url}app/" \
VELVOTIA_SERVICE_URL="${url}app/" \
VELVOTIA_AI_URL="${url}app/" \
VELVOTIA_APPCAST_URL="${url}appcasts/velvotia.json" \
TIME_API_URL="${url}api/Time/current/zone?timeZone=utc" \
xvfb-run -a dotnet run --no-build --project stubs/Host -- --port "$port"

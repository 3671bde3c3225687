#!/usr/bin/env bash
# Starts the console stand-in and POPClient.exe under mono-service, in the foreground, deployed as the
# code expects: MAIN_PATH holds client.xml, scripts and logs; MAIN_PATH/POPClientService holds
# POPClient.exe, its config and libadvapi32.so. RUN is the folder for all of it; the console's data is
# RUN/console, the event log RUN/eventlog/Application. Any appSettings key set in the environment
# (DEBUG_MODE, TIMER1_INTERVAL, FORCED_HOSTNAME, ...) goes into the config; CONSOLE_KEY is the key the
# console accepts (KEY_VALUE_ACK by default). Ctrl-C or SIGTERM stops the service, then the console.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
RUN=${RUN:-/tmp/popclient}
PORT=${PORT:-8080}
MAIN_PATH=${MAIN_PATH:-$RUN/main/}
POWERSHELL_PATH=${POWERSHELL_PATH:-$here/stubs/windows/Windows/System32/WindowsPowerShell/v1.0/powershell.exe}
PATH_POPCONSOLEWS=${PATH_POPCONSOLEWS:-127.0.0.1:$PORT}
KEY_VALUE_ACK=${KEY_VALUE_ACK:-popclient}
FORCED_HOSTNAME=${FORCED_HOSTNAME:-SERVER01}
mkdir -p "$MAIN_PATH/POPClientService" "$RUN/console" "$RUN/eventlog"
cp "$here"/src/bin/Release/net48/{POPClient.exe,POPClient.exe.config,libadvapi32.so} "$MAIN_PATH/POPClientService/"
for key in DEBUG_MODE PATH_POPCONSOLEWS_PROTOCOL PATH_POPCONSOLEWS PATH_POPCONSOLEWS_PATH TIMER1_INTERVAL TIMERLOG_INTERVAL \
           FORCED_HOSTNAME KEY_VALUE_ACK MAIN_PATH POWERSHELL_PATH; do
    if [ -n "${!key+set}" ]; then
        sed -i "s|key=\"$key\" value=\"[^\"]*\"|key=\"$key\" value=\"${!key}\"|" "$MAIN_PATH/POPClientService/POPClient.exe.config"
    fi
done
export PATH="$PATH:$HOME/.dotnet/tools" MONO_IOMAP=all MONO_EVENTLOG_TYPE="local:$RUN/eventlog"
dotnet "$here/stubs/POPConsoleWS/bin/Release/net10.0/POPConsoleWS.dll" --urls "http://127.0.0.1:$PORT" \
    --data "$RUN/console" --key "${CONSOLE_KEY:-$KEY_VALUE_ACK}" &
console=$!
cd "$MAIN_PATH/POPClientService"
mono-service --no-daemon -l:"$RUN/POPClient.lock" POPClient.exe &
service=$!
trap 'kill -TERM $service' TERM INT
wait $service || wait $service || true
kill $console
wait $console || true

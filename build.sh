#!/usr/bin/env bash
# Builds POPClient.exe, the SetServiceStatus stand-in libadvapi32.so beside it, and the console stand-in.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build src/POPClient.csproj -c Release
gcc -shared -fPIC -o src/bin/Release/net48/libadvapi32.so stubs/advapi32.c
dotnet build stubs/POPConsoleWS -c Release

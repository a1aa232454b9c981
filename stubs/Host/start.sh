#!/usr/bin/env bash
# Starts QuabeDex: the API stand-in on 127.0.0.1, then the host (the phone, headless) against it.
# Type commands to the host on standard input (`help` lists them); `quit` or end of input stops both.
set -euo pipefail
repo="$(cd "$(dirname "${BASH_SOURCE[0]}")/../.." && pwd)"
port="${QUABEDEX_API_PORT:-5080}"
dotnet build "$repo/stubs/Host/Host.csproj" -v q -nologo >&2
dotnet build "$repo/stubs/ApiServer/ApiServer.csproj" -v q -nologo >&2
dotnet "$repo/stubs/ApiServer/bin/Debug/net10.0/ApiServer.dll" --urls "http://127.0.0.1:$port" >/dev/null 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until curl -s -o /dev/null "http://127.0.0.1:$port/api/faq"; do sleep 0.2; done
export QUABEDEX_API_URL="http://127.0.0.1:$port/api"
# Development swaps the request host: here to localhost, the same stand-in under another name.
export QUABEDEX_API_URL_DEVELOPMENT="http://localhost:$port/api"
dotnet "$repo/stubs/Host/bin/Debug/net10.0/QuabeDex.Host.dll"

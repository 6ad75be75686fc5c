#!/usr/bin/env bash
# Starts the back-office stand-in on loopback, then the app on the phone stand-in's text screen.
# The silent-login key is made anew for each run; the API credentials are the ones the stand-in accepts.
set -euo pipefail
cd "$(dirname "$0")/.."
port=${SOLNENIA_PORT:-5443}
cert=${SOLNENIA_API_CERT:-$(mktemp -d)/backoffice-cert.pem}
dotnet build stubs/BackOffice/BackOffice.csproj -v q -nologo >/dev/null
dotnet build stubs/Device/Device.csproj -v q -nologo >/dev/null
dotnet run --project stubs/BackOffice --no-build -- --port "$port" --cert "$cert" >/dev/null &
backoffice=$!
trap 'kill $backoffice 2>/dev/null' EXIT
for _ in $(seq 100); do [ -s "$cert" ] && break; sleep 0.2; done
SOLNENIA_API_URL="https://127.0.0.1:$port" SOLNENIA_API_CERT="$cert" \
SOLNENIA_API_PASSWORD="${SOLNENIA_API_PASSWORD:-StandInApiPassword}" \
SOLNENIA_SILENT_LOGIN_KEY="${SOLNENIA_SILENT_LOGIN_KEY:-$(head -c 8 /dev/urandom | od -An -tx1 | tr -d ' \n')}" \
  dotnet run --project stubs/Device --no-build

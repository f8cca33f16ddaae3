#!/usr/bin/env bash
# Builds everything, starts the server stand-ins, then the stand-in phone on the app; typed commands go
# to the phone (see README). The servers stop when the phone quits.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Wordpress.sln -nologo -v q -clp:ErrorsOnly >&2
out=$(mktemp)
dotnet stubs/Servers/bin/Debug/net10.0/Servers.dll > "$out" &
servers=$!
trap 'kill $servers 2>/dev/null; rm -f "$out"' EXIT
until grep -q '^pem ' "$out"; do kill -0 $servers || exit 1; sleep 0.2; done
export HTTPS_PROXY=$(awk '/^proxy /{print $2}' "$out") HTTP_PROXY=$(awk '/^proxy /{print $2}' "$out")
export SSL_CERT_FILE=$(awk '/^pem /{print $2}' "$out")
dotnet stubs/Device/bin/Debug/net10.0/Device.dll src/bin/Debug/net10.0/Wordpress.dll --data "${DATA:-.data}"

#!/usr/bin/env bash
# Starts the stand-ins of stubs/StandIns (the map service at 127.0.0.1:5090, an ACC server at
# 127.0.0.1:8443 with the data file ACC_DATA, by default stubs/StandIns/acc-data.json), then the
# program, which trusts the ACC stand-in's test certificate; Ctrl+C stops all of them.
set -e
cd "$(dirname "$0")/.."
ACC_DATA="$(realpath "${ACC_DATA:-stubs/StandIns/acc-data.json}")"
dotnet build BackEnd.slnx -nologo -v q
standins=stubs/StandIns/bin/Debug/net10.0/StandIns.dll
trap 'kill $(jobs -p) 2>/dev/null' EXIT
dotnet "$standins" map --urls http://127.0.0.1:5090 &
dotnet "$standins" acc "$ACC_DATA" --urls https://127.0.0.1:8443 &
cd ZalleTix
SSL_CERT_FILE="$PWD/../stubs/StandIns/standin-cert.pem" dotnet run --no-build

#!/usr/bin/env bash
# Builds the example and the stand-in gateway, starts the stand-in with the account demo:secret (credit 10)
# on the URL that example/App.config gives as SMS.ServerName, runs the example with this script's arguments
# and stops the stand-in.
# usage: bash example/run.sh UserName Password Recipient Text [Sender [scheduled [validity]]]
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build -nologo -v q example/Example.csproj >/dev/null
dotnet build -nologo -v q stubs/SMSGateway/SMSGateway.csproj >/dev/null
url=$(sed -n 's/.*key="SMS.ServerName" value="\([^"]*\)".*/\1/p' example/App.config)
mono stubs/SMSGateway/bin/Debug/net48/SMSGateway.exe "$url" demo:secret:10 &
gateway=$!
trap 'kill $gateway' EXIT
authority=${url#http://}
authority=${authority%%/*}
for i in $(seq 50); do
    (echo >"/dev/tcp/${authority%:*}/${authority#*:}") 2>/dev/null && break
    sleep 0.2
done
mono example/bin/Debug/net48/Example.exe "$@"

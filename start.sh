#!/usr/bin/env bash
# Starts the plug-in in the POS host stand-in (stubs/FrontHost), pointed at the M-Pesa server stand-in
# (stubs/MPesaServer) on this machine. Cashier commands come from standard input; the plug-in's log goes
# to front-host.log and the server's to mpesa-server.log.
set -eu
cd "$(dirname "$0")"
PORT=${MPESA_PORT:-5080}
URL="http://127.0.0.1:$PORT/"
SHORT_CODE=600000 CONSUMER_KEY=demo-key CONSUMER_SECRET=demo-secret PASS_KEY=demo-pass-key

dotnet build stubs/MPesaServer -v q -nologo >/dev/null
dotnet build stubs/FrontHost -v q -nologo >/dev/null

dotnet stubs/MPesaServer/bin/Debug/net10.0/MPesaServer.dll --urls "$URL" --ShortCode $SHORT_CODE \
  --ConsumerKey $CONSUMER_KEY --ConsumerSecret $CONSUMER_SECRET --PassKey $PASS_KEY \
  --WalletBalance "${MPESA_WALLET_BALANCE:-1000}" >mpesa-server.log 2>&1 &
SERVER=$!
trap 'kill $SERVER' EXIT
until curl -s -o /dev/null "$URL"; do kill -0 $SERVER; sleep 0.2; done

MPesa2__DarajaUrl=$URL MPesa2__IcsUrl=$URL MPesa2__CallbackUrl="${URL}callback" MPesa2__BusinessShortCode=$SHORT_CODE \
MPesa2__ConsumerKey=$CONSUMER_KEY MPesa2__ConsumerSecret=$CONSUMER_SECRET MPesa2__PassKey=$PASS_KEY \
Logging__LogLevel__Default=Warning dotnet stubs/FrontHost/bin/Debug/net10.0/FrontHost.dll 2>front-host.log

#!/usr/bin/env bash
# Builds everything, starts the test peers (tests/peers.sh), runs all tests, stops the peers.
set -e
cd "$(dirname "$0")/.."
dotnet build FtpCtrl.sln
trap 'bash tests/peers.sh stop' EXIT
trap 'exit 130' INT TERM
bash tests/peers.sh start
set +e
dotnet test FtpCtrl.sln --no-build
exit $?

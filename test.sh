#!/usr/bin/env bash
# Builds everything and runs all the tests, with the stand-ins from stubs/ they need (see README.md).
set -euo pipefail
cd "$(dirname "$0")"

gcc -shared -fPIC -o stubs/winspool/libwinspool.drv.so stubs/winspool/winspool.c
export LD_LIBRARY_PATH="$PWD/stubs/winspool${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export WINSPOOL_DIR="$(mktemp -d)" SMTP_STUB_DIR="$(mktemp -d)"

(cd stubs && npm ci --no-audit --no-fund --silent)
stubs/smtp/make-certificate.sh
node stubs/websocket/server.js 18182 & websocket=$!
node stubs/smtp/server.js 18125 mailer secret "$SMTP_STUB_DIR" & smtp=$!
trap 'kill $websocket $smtp; rm -rf "$WINSPOOL_DIR" "$SMTP_STUB_DIR"' EXIT

dotnet test FenriZa.sln

#!/usr/bin/env bash
# Makes the SMTP stand-in's certificate for localhost once, and has the machine (and Mono) trust it.
# Its subject is new each time: Mono finds a trusted certificate by subject, so an old one must not share it.
set -euo pipefail
cd "$(dirname "$0")"
if [ ! -f cert.pem ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -keyout key.pem -out cert.pem \
    -subj "/CN=localhost/OU=FenriZa SMTP stand-in $(date +%s)" -addext subjectAltName=DNS:localhost 2>/dev/null
fi
if ! cmp -s cert.pem /usr/local/share/ca-certificates/fenriza-smtp-stub.crt; then
  cp cert.pem /usr/local/share/ca-certificates/fenriza-smtp-stub.crt
  update-ca-certificates >/dev/null
fi

#!/usr/bin/env bash
# Proxmox VE API stand-in: makes this machine trust the placeholder test CA (certs/test-ca.pem) that signed the
# stand-in's server certificate, so that the Proxmox client's certificate check passes against https://127.0.0.1:8006.
# Idempotent, non-interactive; run as root.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
target=/usr/local/share/ca-certificates/smartdeployment-proxmox-test-ca.crt

if ! command -v update-ca-certificates >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq ca-certificates
fi

if ! cmp -s "$here/certs/test-ca.pem" "$target" 2>/dev/null; then
    install -m 0644 "$here/certs/test-ca.pem" "$target"
    update-ca-certificates >/dev/null
fi

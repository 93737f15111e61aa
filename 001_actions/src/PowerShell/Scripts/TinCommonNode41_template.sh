#!/bin/bash
# TIN, monitoring node (node 4), step 1: the TIN nodes in /etc/hosts and the base packages.
set -e
while read -r line; do
    [ -n "$line" ] || continue
    grep -qxF "$line # TIN" /etc/hosts || echo "$line # TIN" >> /etc/hosts
done <<'HOSTS'
#HOSTS#
HOSTS
export DEBIAN_FRONTEND=noninteractive
apt-get update
apt-get install -y ca-certificates curl

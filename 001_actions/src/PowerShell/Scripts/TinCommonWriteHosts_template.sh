#!/bin/bash
# TIN: adds the TIN nodes to /etc/hosts of a Linux node (lines not there yet), each marked "# TIN".
set -e
while read -r line; do
    [ -n "$line" ] || continue
    grep -qxF "$line # TIN" /etc/hosts || echo "$line # TIN" >> /etc/hosts
done <<'HOSTS'
#HOSTS#
HOSTS

#!/bin/bash
# TIN, monitoring node (node 4), step 2: the iSCSI initiator, logged in to the targets the TIN nodes offer.
set -e
export DEBIAN_FRONTEND=noninteractive
apt-get install -y open-iscsi
systemctl enable --now iscsid
for node in #NODES#; do
    iscsiadm -m discovery -t sendtargets -p "$node" || echo "no iSCSI targets at $node"
done
iscsiadm -m node --op update -n node.startup -v automatic || true
iscsiadm -m node --login || true

#!/bin/bash
# TIN, monitoring node (node 4), step 3: Docker.
set -e
export DEBIAN_FRONTEND=noninteractive
apt-get install -y docker.io
systemctl enable --now docker

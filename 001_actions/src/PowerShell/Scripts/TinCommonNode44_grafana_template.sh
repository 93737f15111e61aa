#!/bin/bash
# TIN, monitoring node (node 4), step 4: Grafana in Docker on port 3000, admin password from write_grafana_creds.
set -e
docker rm -f grafana 2>/dev/null || true
docker volume create grafana-data
docker run -d --name grafana --restart unless-stopped -p 3000:3000 -v grafana-data:/var/lib/grafana \
    -e GF_SECURITY_ADMIN_USER=admin -e 'GF_SECURITY_ADMIN_PASSWORD=#GRAFANA_PASSWORD#' grafana/grafana

#!/usr/bin/env bash
# Stand-in for a Proxmox VE node's shell, as the Proxmox actions reach it over SSH/SCP (port 22, password login):
# Debian's OpenSSH server on 127.0.0.1:22 with a password user whose login shell is bash, the packages that
# ValidateDependentPackages checks (open-iscsi, multipath-tools, jq), and stand-ins for the node's `pvesm` and
# the plugin's `ssy-plugin` commands, which keep the storage configuration in a state file.
# The plugin installer is a .deb of the `ssy-plugin` stand-in, built here and installed once so the command exists.
# Run as root; idempotent; non-interactive.
set -euo pipefail

here=$(cd "$(dirname "$0")" && pwd)
user=pvenode                      # the node's login user of the tests (a test account, no real secret)
password=pvenode-test
base=/opt/pve-node-standin        # stand-in commands, the plugin package and the sshd configuration
state=/var/lib/pve-node-standin   # state file of pvesm/ssy-plugin

export DEBIAN_FRONTEND=noninteractive
missing=()
for p in openssh-server openssh-client sudo open-iscsi multipath-tools jq; do
    dpkg -s "$p" >/dev/null 2>&1 || missing+=("$p")
done
if [ ${#missing[@]} -gt 0 ]; then
    # Packages start no services here (the system sshd would take port 22): ours is started below.
    if [ ! -e /usr/sbin/policy-rc.d ]; then
        printf '#!/bin/sh\nexit 101\n' > /usr/sbin/policy-rc.d
        chmod 0755 /usr/sbin/policy-rc.d
        trap 'rm -f /usr/sbin/policy-rc.d' EXIT
    fi
    apt-get update -qq
    apt-get install -y -qq --no-install-recommends "${missing[@]}" >/dev/null
fi

# The login user: password login, bash, and root rights for dpkg only (a node's packages are installed as root).
id "$user" >/dev/null 2>&1 || useradd -m -s /bin/bash "$user"
[ "$(getent passwd "$user" | cut -d: -f7)" = /bin/bash ] || usermod -s /bin/bash "$user"
echo "$user:$password" | chpasswd
echo "$user ALL=(root) NOPASSWD: /usr/bin/dpkg" > /etc/sudoers.d/pve-node-standin
chmod 0440 /etc/sudoers.d/pve-node-standin

# Stand-in commands, first in the user's PATH (set through ~/.ssh/environment, which sshd reads).
install -d "$base/bin" "$state" "$state/priv"
install -m 0755 "$here/commands/pvesm" "$base/bin/pvesm"
printf '#!/bin/sh\n# dpkg as root, as on a Proxmox node where the actions log in as root.\nexec sudo -n /usr/bin/dpkg "$@"\n' > "$base/bin/dpkg"
chmod 0755 "$base/bin/dpkg"
touch "$state/storage.cfg"
chown -R "$user:$user" "$state"
chmod 0700 "$state/priv"
home=$(getent passwd "$user" | cut -d: -f6)
install -d -o "$user" -g "$user" -m 0700 "$home/.ssh"
echo "PATH=$base/bin:/usr/local/sbin:/usr/local/bin:/usr/sbin:/usr/bin:/sbin:/bin" > "$home/.ssh/environment"
chown "$user:$user" "$home/.ssh/environment"

# The plugin installer: a .deb that installs the ssy-plugin stand-in as /usr/bin/ssy-plugin.
pkg=$(mktemp -d)
install -d "$pkg/DEBIAN" "$pkg/usr/bin"
install -m 0755 "$here/commands/ssy-plugin" "$pkg/usr/bin/ssy-plugin"
cat > "$pkg/DEBIAN/control" <<CONTROL
Package: ssy-plugin
Version: 1.0.0
Architecture: all
Maintainer: Smart Deployment tests <tests@localhost>
Depends: bash
Description: Stand-in for the storage product's Proxmox VE plugin (ssy-plugin command)
CONTROL
dpkg-deb --build --root-owner-group "$pkg" "$base/ssy-plugin.deb" >/dev/null
rm -rf "$pkg"
dpkg -i "$base/ssy-plugin.deb" >/dev/null

# sshd of our own (own configuration and pid file), on 127.0.0.1:22 only.
ssh-keygen -A >/dev/null
install -d -m 0755 /run/sshd
cat > "$base/sshd_config" <<CONFIG
ListenAddress 127.0.0.1
Port 22
PidFile /run/pve-node-standin-sshd.pid
HostKey /etc/ssh/ssh_host_ed25519_key
HostKey /etc/ssh/ssh_host_rsa_key
PasswordAuthentication yes
KbdInteractiveAuthentication no
PermitRootLogin no
PermitUserEnvironment PATH
UsePAM yes
AllowUsers $user
CONFIG
pidfile=/run/pve-node-standin-sshd.pid
running() { [ -f "$pidfile" ] && [ "$(cat "/proc/$(cat "$pidfile")/comm" 2>/dev/null)" = sshd ]; }
if running; then
    kill -HUP "$(cat "$pidfile")"        # already running: re-read the configuration
else
    /usr/sbin/sshd -f "$base/sshd_config"
fi
for _ in $(seq 1 50); do
    (exec 3<>/dev/tcp/127.0.0.1/22) 2>/dev/null && break
    sleep 0.1
done
running && (exec 3<>/dev/tcp/127.0.0.1/22) 2>/dev/null || { echo "our sshd does not answer on 127.0.0.1:22 (is another sshd using the port?)" >&2; exit 1; }
echo "Proxmox node shell stand-in: ssh $user@127.0.0.1 (sshd pid $(cat "$pidfile"))"

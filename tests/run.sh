#!/usr/bin/env bash
# Builds the solution and runs every test, with the FTP and SFTP test servers on 127.0.0.1.
# Run as root on Debian 12: installs what is missing (python3-pyftpdlib, openssh-server), creates the local
# test user, starts the servers, exports their settings for the tests and stops the servers at the end.
# Sourced (`. tests/run.sh`), it only defines the functions: start_servers, then `dotnet test ...`, then stop_servers.

AU_TEST_USER=autest
AU_TEST_PASSWORD=autest-Pw-1

install_servers() {
    local missing=() package
    for package in python3-pyftpdlib openssh-server; do
        dpkg-query -W -f='${Status}' "$package" 2>/dev/null | grep -q "install ok installed" || missing+=("$package")
    done
    if [ ${#missing[@]} -gt 0 ]; then
        apt-get update
        DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends "${missing[@]}"
    fi
}

free_port() {
    /usr/bin/python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])'
}

wait_port() {
    local i
    for i in $(seq 100); do
        (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
        sleep 0.1
    done
    echo "Nothing listens on 127.0.0.1:$1 ($2):" >&2
    cat "$AU_SERVERS_DIR/$2.log" >&2
    return 1
}

start_servers() {
    install_servers
    AU_SERVERS_DIR=$(mktemp -d /tmp/au-servers.XXXXXX)

    # FTP: pyftpdlib serves a folder of its own to one user with write access
    export AU_FTP_PORT AU_FTP_ROOT="$AU_SERVERS_DIR/ftp" AU_FTP_USER=$AU_TEST_USER AU_FTP_PASSWORD=$AU_TEST_PASSWORD
    AU_FTP_PORT=$(free_port)
    mkdir -p "$AU_FTP_ROOT"
    /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p "$AU_FTP_PORT" -w -d "$AU_FTP_ROOT" \
        -u "$AU_FTP_USER" -P "$AU_FTP_PASSWORD" >"$AU_SERVERS_DIR/ftp.log" 2>&1 &
    AU_FTP_PID=$!
    wait_port "$AU_FTP_PORT" ftp

    # SFTP: a second sshd with its own config and host key; the local test user logs in with a password
    id -u "$AU_TEST_USER" >/dev/null 2>&1 || useradd --create-home --shell /bin/sh "$AU_TEST_USER"
    echo "$AU_TEST_USER:$AU_TEST_PASSWORD" | chpasswd
    export AU_SFTP_PORT AU_SFTP_ROOT AU_SFTP_USER=$AU_TEST_USER AU_SFTP_PASSWORD=$AU_TEST_PASSWORD
    AU_SFTP_PORT=$(free_port)
    AU_SFTP_ROOT="$(getent passwd "$AU_TEST_USER" | cut -d: -f6)/$(basename "$AU_SERVERS_DIR")"
    mkdir -p "$AU_SFTP_ROOT" /run/sshd
    chown "$AU_TEST_USER:" "$AU_SFTP_ROOT"
    ssh-keygen -q -t ed25519 -N "" -f "$AU_SERVERS_DIR/ssh_host_ed25519_key"
    cat >"$AU_SERVERS_DIR/sshd_config" <<EOF
Port $AU_SFTP_PORT
ListenAddress 127.0.0.1
HostKey $AU_SERVERS_DIR/ssh_host_ed25519_key
PidFile $AU_SERVERS_DIR/sshd.pid
AllowUsers $AU_TEST_USER
PermitRootLogin no
PubkeyAuthentication no
PasswordAuthentication yes
KbdInteractiveAuthentication no
UsePAM no
Subsystem sftp internal-sftp
EOF
    /usr/sbin/sshd -D -e -f "$AU_SERVERS_DIR/sshd_config" >"$AU_SERVERS_DIR/sshd.log" 2>&1 &
    AU_SFTP_PID=$!
    wait_port "$AU_SFTP_PORT" sshd
}

stop_servers() {
    local pid
    for pid in ${AU_FTP_PID:-} ${AU_SFTP_PID:-}; do
        kill "$pid" 2>/dev/null || true
        wait "$pid" 2>/dev/null || true
    done
    rm -rf "${AU_SFTP_ROOT:-/nonexistent}" "${AU_SERVERS_DIR:-/nonexistent}"
    AU_FTP_PID= AU_SFTP_PID= AU_SFTP_ROOT= AU_SERVERS_DIR=
}

if [ "${BASH_SOURCE[0]}" = "$0" ]; then
    set -euo pipefail
    cd "$(dirname "$0")/.."
    trap stop_servers EXIT
    start_servers
    dotnet test MelveVo.Plugin.Feed.AutomaticUpdates.sln --logger "console;verbosity=normal"
fi

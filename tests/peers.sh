#!/usr/bin/env bash
# Test peers for the FtpCtrl and Socks tests, all on 127.0.0.1 (see README.md, "Test peers").
#   bash tests/peers.sh start   installs what is missing (Debian packages), creates the test user,
#                               certificate and configs, starts every peer and waits for its port
#   bash tests/peers.sh stop    stops the peers started here, by their recorded PIDs
# Needs root. State (certificate, configs, logs, PIDs) lives in $PEERS_DIR (default /tmp/ftpctrl-peers).
set -euo pipefail

DIR=${PEERS_DIR:-/tmp/ftpctrl-peers}
USER_NAME=ftptest
USER_PASS=ftptest123
USER_HOME=/home/ftptest
PACKAGES="vsftpd dante-server openssh-server openssh-client openssl python3-pyftpdlib"
# name:port of every peer, in start order
PEERS="vsftpd:2121 vsftpd-implicit:990 pyftpdlib:2122 danted-none:1080 danted-username:1081 sshd:2222 ssh-socks:1082"

log() { echo "peers: $*" >&2; }

# --- PIDs ----------------------------------------------------------------------------------------

# start time of a process (field 22 of /proc/PID/stat), to tell a recorded PID from a reused one
starttime() { awk '{ sub(/^.*\) /, ""); print $20 }' "/proc/$1/stat" 2>/dev/null; }

# true if PID runs (a zombie does not count: PID 1 may never reap it)
alive() { [ -d "/proc/$1" ] && ! grep -q '^State:[[:space:]]*Z' "/proc/$1/status" 2> /dev/null; }

# all descendants of a PID
descendants() {
    local child
    for child in $(ps -o pid= --ppid "$1" 2>/dev/null); do
        echo "$child"
        descendants "$child"
    done
}

stop_one() {
    local file=$1 pid start pids p alive
    read -r pid start < "$file" || true
    rm -f "$file"
    [ -n "${pid:-}" ] && alive "$pid" && [ "$(starttime "$pid")" = "$start" ] || return 0
    pids="$pid $(descendants "$pid")"
    kill -TERM -- "-$pid" 2>/dev/null || true
    kill -TERM $pids 2>/dev/null || true
    for _ in $(seq 50); do
        alive=""
        for p in $pids; do alive "$p" && alive=1; done
        [ -z "$alive" ] && return 0
        sleep 0.1
    done
    kill -KILL -- "-$pid" 2>/dev/null || true
    kill -KILL $pids 2>/dev/null || true
}

stop_all() {
    local peer file
    # reverse start order: the ssh client goes before sshd, so sshd's session child ends with it
    for peer in $(echo $PEERS | tr ' ' '\n' | tac); do
        file="$DIR/${peer%%:*}.pid"
        [ -f "$file" ] && stop_one "$file"
    done
    rm -f "$DIR"/*.pidfile
    return 0
}

# run NAME CMD...: starts CMD in a session of its own, output to NAME.log, records "PID starttime"
run() {
    local name=$1 pid
    shift
    setsid "$@" < /dev/null >> "$DIR/$name.log" 2>&1 &
    pid=$!
    sleep 0.2
    echo "$pid $(starttime "$pid")" > "$DIR/$name.pid"
}

# --- setup ---------------------------------------------------------------------------------------

install_packages() {
    local missing="" p created=""
    for p in $PACKAGES; do
        dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep -q 'ok installed' || missing="$missing $p"
    done
    [ -z "$missing" ] && return 0
    log "installing$missing"
    # no service of these packages is to start on its own (there may be no init system at all)
    if [ ! -e /usr/sbin/policy-rc.d ]; then
        printf '#!/bin/sh\nexit 101\n' > /usr/sbin/policy-rc.d
        chmod +x /usr/sbin/policy-rc.d
        created=1
    fi
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -q && apt-get install -y -q $missing || { [ -n "$created" ] && rm -f /usr/sbin/policy-rc.d; return 1; }
    [ -n "$created" ] && rm -f /usr/sbin/policy-rc.d
    return 0
}

make_users() {
    if ! id "$USER_NAME" > /dev/null 2>&1; then
        # no skeleton files: the home is listed over FTP by the tests
        useradd -d "$USER_HOME" -s /bin/bash "$USER_NAME"
    fi
    echo "$USER_NAME:$USER_PASS" | chpasswd
    mkdir -p "$USER_HOME"
    chown "$USER_NAME:" "$USER_HOME"
    grep -qx /bin/bash /etc/shells || echo /bin/bash >> /etc/shells
    # vsftpd's anonymous login runs as "ftp" in /srv/ftp
    id ftp > /dev/null 2>&1 || useradd --system -d /srv/ftp -s /usr/sbin/nologin ftp
    mkdir -p /srv/ftp /var/run/vsftpd/empty /run/sshd
    chmod 755 /srv/ftp /run/sshd
}

make_files() {
    mkdir -p "$DIR"
    chmod 755 "$DIR"
    if [ ! -s "$DIR/cert.pem" ]; then
        openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -keyout "$DIR/key.pem" -out "$DIR/cert.pem" \
            -subj "/CN=localhost" -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" 2> /dev/null
        chmod 600 "$DIR/key.pem"
    fi
    [ -s "$DIR/ssh_host_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$DIR/ssh_host_key"
    [ -s "$DIR/ssh_client_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$DIR/ssh_client_key"
    # sshd reads this as ftptest; kept here, not in the home, so FTP listings of the home stay clean
    cp "$DIR/ssh_client_key.pub" "$DIR/authorized_keys"
    chmod 644 "$DIR/authorized_keys"

    vsftpd_conf 2121 30000 30100 NO > "$DIR/vsftpd.conf"
    vsftpd_conf 990 30101 30200 YES > "$DIR/vsftpd-implicit.conf"
    danted_conf 1080 none > "$DIR/danted-none.conf"
    danted_conf 1081 username > "$DIR/danted-username.conf"

    cat > "$DIR/sshd_config" << EOF
Port 2222
ListenAddress 127.0.0.1
HostKey $DIR/ssh_host_key
PidFile $DIR/sshd.pidfile
AuthorizedKeysFile $DIR/authorized_keys
PasswordAuthentication no
KbdInteractiveAuthentication no
PubkeyAuthentication yes
AllowTcpForwarding yes
UsePAM no
StrictModes no
EOF

    cat > "$DIR/pyftpdlib_server.py" << EOF
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

authorizer = DummyAuthorizer()
authorizer.add_user("$USER_NAME", "$USER_PASS", "$USER_HOME", perm="elradfmwMT")
handler = FTPHandler
handler.authorizer = authorizer
handler.passive_ports = range(30201, 30301)
FTPServer(("127.0.0.1", 2122), handler).serve_forever()
EOF
    chmod 644 "$DIR/pyftpdlib_server.py"
}

# vsftpd_conf PORT PASV_MIN PASV_MAX IMPLICIT: one whole file per instance (no sed on a shared copy)
vsftpd_conf() {
    cat << EOF
listen=YES
listen_ipv6=NO
listen_address=127.0.0.1
listen_port=$1
background=NO
anonymous_enable=YES
no_anon_password=YES
anon_root=/srv/ftp
local_enable=YES
write_enable=YES
local_umask=022
pasv_enable=YES
pasv_min_port=$2
pasv_max_port=$3
port_enable=YES
connect_from_port_20=NO
seccomp_sandbox=NO
isolate=NO
isolate_network=NO
xferlog_enable=YES
log_ftp_protocol=YES
dual_log_enable=YES
vsftpd_log_file=$DIR/vsftpd-$1.protocol.log
xferlog_file=$DIR/vsftpd-$1.xfer.log
secure_chroot_dir=/var/run/vsftpd/empty
pam_service_name=vsftpd
ssl_enable=YES
implicit_ssl=$4
rsa_cert_file=$DIR/cert.pem
rsa_private_key_file=$DIR/key.pem
ssl_sslv2=NO
ssl_sslv3=NO
ssl_tlsv1=YES
ssl_request_cert=NO
allow_anon_ssl=YES
force_local_logins_ssl=NO
force_local_data_ssl=NO
force_anon_logins_ssl=NO
force_anon_data_ssl=NO
require_ssl_reuse=NO
ssl_ciphers=HIGH
EOF
}

# danted_conf PORT METHOD
danted_conf() {
    cat << EOF
logoutput: $DIR/danted-$2.protocol.log
internal: 127.0.0.1 port = $1
external: 127.0.0.1
clientmethod: none
socksmethod: $2
user.privileged: root
user.unprivileged: nobody
client pass {
  from: 127.0.0.0/8 to: 0.0.0.0/0
  log: error
}
socks pass {
  from: 0.0.0.0/0 to: 0.0.0.0/0
  command: bind connect bindreply udpassociate udpreply
  log: connect disconnect error
}
EOF
}

# --- start ---------------------------------------------------------------------------------------

port_open() { (exec 3<> "/dev/tcp/127.0.0.1/$1") 2> /dev/null; }

fail() {
    local f
    log "$*"
    for f in "$DIR"/*.log; do
        [ -s "$f" ] || continue
        echo "----- $f" >&2
        tail -n 30 "$f" >&2
    done
    stop_all
    exit 1
}

wait_port() {
    local name=$1 port=$2 pid rc
    for _ in $(seq 100); do
        port_open "$port" && return 0
        read -r pid _ < "$DIR/$name.pid"
        alive "$pid" || { rc=0; wait "$pid" || rc=$?; fail "$name (port $port) exited with code $rc"; }
        sleep 0.2
    done
    fail "$name did not answer on port $port within 20 s"
}

start_all() {
    local peer port busy=""
    install_packages
    make_users
    stop_all
    for peer in $PEERS; do
        port=${peer##*:}
        port_open "$port" && busy="$busy $port"
    done
    [ -z "$busy" ] || { ss -ltnp >&2; log "ports already in use by something not started here:$busy"; exit 1; }
    make_files
    rm -f "$DIR"/*.log

    run vsftpd /usr/sbin/vsftpd "$DIR/vsftpd.conf"
    run vsftpd-implicit /usr/sbin/vsftpd "$DIR/vsftpd-implicit.conf"
    # as ftptest, so that what it writes in the home belongs to ftptest as with vsftpd; in its home,
    # as pyftpdlib changes back into the folder it started in after each CWD
    run pyftpdlib setpriv --reuid="$USER_NAME" --regid="$USER_NAME" --init-groups \
        env -C "$USER_HOME" /usr/bin/python3 "$DIR/pyftpdlib_server.py"
    run danted-none /usr/sbin/danted -f "$DIR/danted-none.conf" -p "$DIR/danted-none.pidfile"
    run danted-username /usr/sbin/danted -f "$DIR/danted-username.conf" -p "$DIR/danted-username.pidfile"
    run sshd /usr/sbin/sshd -D -e -f "$DIR/sshd_config"
    for peer in $PEERS; do
        [ "${peer%%:*}" = ssh-socks ] && break
        wait_port "${peer%%:*}" "${peer##*:}"
    done
    run ssh-socks ssh -N -D 127.0.0.1:1082 -p 2222 -i "$DIR/ssh_client_key" \
        -o StrictHostKeyChecking=no -o UserKnownHostsFile=/dev/null -o BatchMode=yes \
        -o ExitOnForwardFailure=yes -o ServerAliveInterval=30 -o LogLevel=ERROR "$USER_NAME@127.0.0.1"
    wait_port ssh-socks 1082
    log "all peers up (state in $DIR)"
}

[ "$(id -u)" = 0 ] || { log "must run as root"; exit 1; }
case "${1:-}" in
    start) start_all ;;
    stop) stop_all; log "stopped" ;;
    *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac

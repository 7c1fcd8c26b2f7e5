#!/bin/sh
# Makes, once, the network namespace that is this project's test host (stand-in for the
# machine's own network address): a veth pair, 10.99.0.1/24 on the namespace's side, lo up,
# and /etc/netns/ftputil/hosts mapping this machine's host name to 10.99.0.1.
# Run the service, its clients and the tests with: ip netns exec ftputil COMMAND
set -e
NS=ftputil
ADDR=10.99.0.1
if ! ip netns list | grep -qw "$NS"; then
    ip netns add "$NS"
fi
if ! ip link show ftpu0 >/dev/null 2>&1; then
    ip link add ftpu0 type veth peer name ftpu1
    ip link set ftpu1 netns "$NS"
fi
ip link set ftpu0 up
ip netns exec "$NS" ip link set lo up
ip netns exec "$NS" ip addr replace "$ADDR/24" dev ftpu1
ip netns exec "$NS" ip link set ftpu1 up
mkdir -p "/etc/netns/$NS"
printf '127.0.0.1\tlocalhost\n%s\t%s\n' "$ADDR" "$(hostname)" > "/etc/netns/$NS/hosts"

# A Samba server on the namespace's loopback (127.0.0.1:445) with one share, "share", and one
# user, "dradevio" with the password "dradevio-pass", for SMBClient's tests and example.
SMB=/run/ftputil-samba
if ! id dradevio >/dev/null 2>&1; then
    useradd -M -s /usr/sbin/nologin dradevio
fi
mkdir -p "$SMB/share" "$SMB/private" "$SMB/state" "$SMB/cache" "$SMB/lock" "$SMB/pid"
chown dradevio "$SMB/share"
cat > "$SMB/smb.conf" <<CONF
[global]
    server role = standalone server
    interfaces = 127.0.0.1
    bind interfaces only = yes
    disable netbios = yes
    smb ports = 445
    map to guest = never
    passdb backend = tdbsam:$SMB/private/passdb.tdb
    private dir = $SMB/private
    state directory = $SMB/state
    cache directory = $SMB/cache
    lock directory = $SMB/lock
    pid directory = $SMB/pid
    log file = $SMB/log.%m
    load printers = no
    printcap name = /dev/null
    disable spoolss = yes
[share]
    path = $SMB/share
    read only = no
    valid users = dradevio
CONF
printf 'dradevio-pass\ndradevio-pass\n' | smbpasswd -c "$SMB/smb.conf" -s -a dradevio >/dev/null
if ! ip netns exec "$NS" ss -tln | grep -q '127.0.0.1:445 '; then
    ip netns exec "$NS" smbd -D -s "$SMB/smb.conf"
    for i in 1 2 3 4 5 6 7 8 9 10; do
        ip netns exec "$NS" ss -tln | grep -q '127.0.0.1:445 ' && break
        sleep 1
    done
fi

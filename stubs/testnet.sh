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

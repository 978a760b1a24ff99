#!/usr/bin/env bash
# Runs COMMAND against the stand-in for Microsoft Graph and its sign-in service (stubs/GraphStandIn):
# builds and starts it on 127.0.0.1:443 with a certificate from a CA made here and trusted by Mono,
# then runs COMMAND with graph.microsoft.com and login.microsoftonline.com mapped to 127.0.0.1 in
# a private mount namespace (the machine's /etc/hosts stays as it is) and with MONO_IOMAP=all.
# Needs root. Exits with COMMAND's status.
# Usage: stubs/standin.sh COMMAND [ARG...]
set -euo pipefail
[ $# -gt 0 ] || { echo "usage: $0 COMMAND [ARG...]" >&2; exit 2; }
here=$(cd "$(dirname "$0")" && pwd)
work=$(mktemp -d)
names="graph.microsoft.com login.microsoftonline.com"

# A new CA name each run: Mono's BTLS store names its files by the subject's hash.
openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj "/CN=Graph stand-in CA ${work##*/}" \
    -keyout "$work/ca.key" -out "$work/ca.crt" 2>/dev/null
openssl req -newkey rsa:2048 -nodes -subj "/CN=graph.microsoft.com" \
    -keyout "$work/server.key" -out "$work/server.csr" 2>/dev/null
printf 'subjectAltName=DNS:graph.microsoft.com,DNS:login.microsoftonline.com\n' > "$work/ext"
openssl x509 -req -in "$work/server.csr" -CA "$work/ca.crt" -CAkey "$work/ca.key" -CAcreateserial \
    -days 2 -extfile "$work/ext" -out "$work/server.crt" 2>/dev/null
cert-sync --user "$work/ca.crt" >/dev/null

dotnet build "$here/GraphStandIn/GraphStandIn.csproj" -c Release -o "$work/bin" >"$work/build.log" \
    || { cat "$work/build.log"; exit 1; }
log="$work/standin.log"
dotnet "$work/bin/GraphStandIn.dll" "$work/server.crt" "$work/server.key" >"$log" 2>&1 &
pid=$!
trap 'kill $pid 2>/dev/null; wait $pid 2>/dev/null || true' EXIT
echo "stand-in log: $log"

ready=no
for i in $(seq 1 60); do
    curl -s -o /dev/null --cacert "$work/ca.crt" --resolve graph.microsoft.com:443:127.0.0.1 \
        https://graph.microsoft.com/v1.0/ && { ready=yes; break; }
    kill -0 $pid 2>/dev/null || break
    sleep 1
done
[ $ready = yes ] || { echo "the stand-in did not answer:" >&2; cat "$log" >&2; exit 1; }

{ cat /etc/hosts; echo "127.0.0.1 $names"; } > "$work/hosts"
status=0
unshare -m bash -c 'mount --bind "$0" /etc/hosts && MONO_IOMAP=all exec "$@"' "$work/hosts" "$@" || status=$?
exit $status

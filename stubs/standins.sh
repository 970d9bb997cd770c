#!/bin/bash
# Starts and stops the stand-ins: the S3 stand-in (moto_server) and the stand-in for the product's
# web API (ApiServer). Usage: stubs/standins.sh start|stop
# Ports: S3_PORT (18081) and API_PORT (18080), as in src/App.config; pids and logs in STANDINS_DIR.
set -e
here="$(cd "$(dirname "$0")" && pwd)"
dir="${STANDINS_DIR:-${TMPDIR:-/tmp}/standins}"
s3_port="${S3_PORT:-18081}"
api_port="${API_PORT:-18080}"
exe="$here/ApiServer/bin/Release/net48/ApiServer.exe"

wait_for() { # url name
    for i in $(seq 1 60); do
        curl -s -o /dev/null -X POST "$1" && return 0
        sleep 0.5
    done
    echo "$2 did not answer, see $dir" >&2; return 1
}

case "$1" in
start)
    mkdir -p "$dir"
    dotnet build -c Release "$here/ApiServer/ApiServer.csproj" > "$dir/build.log"
    moto_server -H 127.0.0.1 -p "$s3_port" > "$dir/s3.log" 2>&1 &
    echo $! > "$dir/s3.pid"
    wait_for "http://127.0.0.1:$s3_port/" "S3 stand-in"
    mono "$exe" --port "$api_port" --s3 "http://127.0.0.1:$s3_port" > "$dir/api.log" 2>&1 &
    echo $! > "$dir/api.pid"
    wait_for "http://127.0.0.1:$api_port/grid/ping" "API stand-in"
    echo "stand-ins up: API 127.0.0.1:$api_port, S3 http://127.0.0.1:$s3_port (logs in $dir)"
    ;;
stop)
    for p in api s3; do
        [ -f "$dir/$p.pid" ] && kill "$(cat "$dir/$p.pid")" 2>/dev/null || true
        rm -f "$dir/$p.pid"
    done
    ;;
*)
    echo "usage: $0 start|stop" >&2; exit 2
    ;;
esac

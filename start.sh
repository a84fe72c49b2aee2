#!/usr/bin/env bash
# Starts the whole back end: missing Debian packages, PostgreSQL (schema loaded when absent), the
# build, the stand-ins in stubs/, one fastcgi-mono-server4 per web application and nginx in front.
#   ./start.sh        start, wait until both applications answer, run until Ctrl-C
#   ./start.sh stop   stop an instance started from another shell
# Pids and logs go to run/.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
run="$root/run"

stop() {
    local f pid
    for f in "$run"/*.pid; do
        [ -e "$f" ] || continue
        pid=$(cat "$f"); rm -f "$f"
        kill "$pid" 2>/dev/null || continue
        for _ in $(seq 1 20); do kill -0 "$pid" 2>/dev/null || break; sleep 0.5; done
        kill -9 "$pid" 2>/dev/null || true
    done
}

if [ "${1:-}" = "stop" ]; then stop; echo "stopped"; exit 0; fi

mkdir -p "$run"
for f in "$run"/*.pid; do
    if [ -e "$f" ] && kill -0 "$(cat "$f")" 2>/dev/null; then
        echo "already running (see $run); stop it with: ./start.sh stop" >&2; exit 1
    fi
done
rm -f "$run"/*.pid

bash ./install.sh
bash db/init.sh
# The lock keeps builds of this tree by concurrent shells apart.
flock /tmp/backend-build.lock dotnet build BackEnd.sln -nologo -v q -clp:ErrorsOnly

trap stop EXIT
trap 'exit 130' INT TERM

bg() { # name, command...: start in the background, log and pid in run/
    local name=$1; shift
    "$@" >"$run/$name.log" 2>&1 &
    echo $! >"$run/$name.pid"
}
[ -f stubs/esb_stub.py ] && bg esb_stub python3 stubs/esb_stub.py --port 8090
[ -f stubs/platform_stub.py ] && bg platform_stub python3 stubs/platform_stub.py --port 8091
bg ars fastcgi-mono-server4 --applications=/:"$root/src/ARSWebService" --socket=tcp:127.0.0.1:9080
bg his fastcgi-mono-server4 --applications=/:"$root/src/HISWebService" --socket=tcp:127.0.0.1:9081
sed -e "s|@RUN@|$run|g" -e "s|@SRC@|$root/src|g" host/nginx.conf >"$run/nginx.conf"
/usr/sbin/nginx -c "$run/nginx.conf" >"$run/nginx.log" 2>&1 &

# The first request to each application compiles it: allow five minutes at most.
deadline=$((SECONDS + 300))
for url in http://127.0.0.1:8080/Service1.svc?wsdl http://127.0.0.1:8081/SelriNexService/SelriNexService.svc?wsdl; do
    until [ "$(curl -s -o /dev/null -w '%{http_code}' -m 20 "$url")" = 200 ]; do
        if [ $SECONDS -ge $deadline ]; then echo "no answer from $url; logs in $run" >&2; exit 1; fi
        sleep 1
    done
done
echo "ARSWebService: http://127.0.0.1:8080/  (e.g. http://127.0.0.1:8080/Service1.svc)"
echo "HISWebService: http://127.0.0.1:8081/  (e.g. http://127.0.0.1:8081/SelriNexService/SelriNexService.svc)"
echo "running; logs in $run; Ctrl-C or ./start.sh stop to stop"
wait

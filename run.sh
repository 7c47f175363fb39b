#!/usr/bin/env bash
# Starts the EvriMex site at http://localhost:$PORT/ (8080): builds it when needed, makes the
# database from App_Data/EverDB.sql when it is missing, and runs fastcgi-mono-server4 behind
# nginx, with the SMTP stand-in (stubs/smtp_server.py) for the contact e-mail. Ctrl-C (or ending
# this script) stops them all.
#   PORT       the site's port (8080); fastcgi-mono-server4 listens on PORT+1000
#   SITE_ROOT  the web root (src/)
#   RUN_DIR    pids, logs, nginx's files and the mailbox of the SMTP stand-in (.run/)
set -eu
here=$(cd "$(dirname "$0")" && pwd)
PORT=${PORT:-8080}
FCGI_PORT=$((PORT + 1000))
SITE_ROOT=$(cd "${SITE_ROOT:-$here/src}" && pwd)
RUN_DIR=${RUN_DIR:-$here/.run}
mkdir -p "$RUN_DIR"
RUN_DIR=$(cd "$RUN_DIR" && pwd)

dll="$here/src/bin/EvriMex.dll"
if [ ! -f "$dll" ] || [ -n "$(find "$here/src" "$here/stubs" -newer "$dll" -not -path '*/obj/*' \
    \( -name '*.cs' -o -name '*.csproj' -o -name '*.csdl' -o -name '*.ssdl' -o -name '*.msl' \) | head -n 1)" ]; then
  dotnet build "$here/src/EvriMex.csproj" -nologo -v q
fi

db="$SITE_ROOT/App_Data/EverDB.sqlite"
[ -f "$db" ] || sqlite3 "$db" < "$SITE_ROOT/App_Data/EverDB.sql"

pids=()
stop() {
  trap - EXIT INT TERM
  [ ${#pids[@]} -eq 0 ] || kill "${pids[@]}" 2>/dev/null || true
  wait 2>/dev/null || true
}
trap stop EXIT
trap 'exit 0' INT TERM

fastcgi-mono-server4 /applications=/:"$SITE_ROOT" /socket=tcp:127.0.0.1:$FCGI_PORT \
  > "$RUN_DIR/mono.log" 2>&1 &
pids+=($!)
site=($!)

sed -e "s|@RUN_DIR@|$RUN_DIR|g" -e "s|@SITE_ROOT@|$SITE_ROOT|g" -e "s|@PORT@|$PORT|g" \
  -e "s|@FCGI_PORT@|$FCGI_PORT|g" "$here/nginx.conf" > "$RUN_DIR/nginx.conf"
nginx -c "$RUN_DIR/nginx.conf" -p "$RUN_DIR" &
pids+=($!)
site+=($!)

# The club's mail server: the stand-in takes the login that HomeController.SendEmail sends.
/usr/bin/python3 "$here/stubs/smtp_server.py" --port 587 --user info@mailhost.example \
  --password YOUR_SMTP_PASSWORD --mailbox "$RUN_DIR/mailbox" --cert "$here/.run/localhost.pem" \
  > "$RUN_DIR/smtp.log" 2>&1 &
pids+=($!)
echo $! > "$RUN_DIR/smtp.pid"

echo "EvriMex: http://localhost:$PORT/ (Ctrl-C stops)"
# The site runs until Mono's server or nginx ends; the SMTP stand-in may stop on its own.
wait -n "${site[@]}"

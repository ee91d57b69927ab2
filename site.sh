#!/bin/bash
# Builds and runs the site on loopback: PostgreSQL, the SQL Server stand-in (stubs/SqlServer) with the
# schema (db/), fastcgi-mono-server4 and nginx.
#   ./site.sh start   build if needed, start everything, print the address
#   ./site.sh stop    stop everything
#   ./site.sh test    stop the site, start a copy of it on a fresh database (in run-test/), run the tests, stop
set -e
ROOT=$(cd "$(dirname "$0")" && pwd)
. "$ROOT/site.conf"
SITE="$ROOT/VELNORIAWeb/src"
RUN="$ROOT/run"
SQL_ADDR=$(sed -n 's/.*Data Source=\([^;]*\);.*/\1/p' "$SITE/web.config" | head -1)
SQL_HOST=${SQL_ADDR%,*}
SQL_PORT=${SQL_ADDR#*,}
PG="Host=$HOST;Port=$PG_PORT;Username=postgres;Database=velnoria"
STANDIN="$ROOT/stubs/SqlServer/bin/Release/net10.0/SqlServerStandIn.dll"
PGBIN=$(ls -d /usr/lib/postgresql/*/bin | tail -1)
export MONO_IOMAP=all

as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }

wait_port() {
	i=0
	until (echo > /dev/tcp/$1/$2) 2>/dev/null; do
		i=$((i+1)); [ $i -lt 120 ] || { echo "nothing listens on $1:$2 (see $RUN/*.log)"; exit 1; }
		sleep 0.5
	done
}

build() {
	dotnet build "$ROOT/VELNORIA.slnx" -nologo -v q -clp:ErrorsOnly
	dotnet build "$ROOT/stubs/SqlServer" -c Release -nologo -v q -clp:ErrorsOnly
}

start() {
	mkdir -p "$RUN"
	if [ ! -d "$RUN/pgdata" ]; then
		mkdir -p "$RUN/pgdata"
		[ "$(id -u)" = 0 ] && chown postgres "$RUN" "$RUN/pgdata"
		as_pg "$PGBIN/initdb" -D "$RUN/pgdata" -U postgres -A trust -E UTF8 --locale=C.UTF-8 > "$RUN/initdb.log"
		FRESH=1
	fi
	as_pg "$PGBIN/pg_ctl" -D "$RUN/pgdata" -l "$RUN/postgres.log" -w \
		-o "-h $HOST -p $PG_PORT -k $RUN" start > /dev/null
	if [ -n "$FRESH" ]; then
		as_pg "$PGBIN/createdb" -h $HOST -p $PG_PORT -U postgres velnoria
		for f in "$ROOT"/db/*.sql; do dotnet "$STANDIN" load --pg "$PG" "$f"; done
		# photos uploaded for an earlier database go; the placeholders stay
		find "$SITE/images" -mindepth 2 -type f ! -name '*noimg.jpg' -delete
	fi
	dotnet "$STANDIN" serve --listen "$SQL_HOST:$SQL_PORT" --pg "$PG" > "$RUN/standin.log" 2>&1 &
	echo $! > "$RUN/standin.pid"
	wait_port $SQL_HOST $SQL_PORT
	fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:$HOST:$FCGI_PORT /printlog=false \
		> "$RUN/fastcgi.log" 2>&1 &
	echo $! > "$RUN/fastcgi.pid"
	sed -e "s|@HOST@|$HOST|g" -e "s|@WEB_PORT@|$WEB_PORT|g" -e "s|@FCGI_PORT@|$FCGI_PORT|g" \
		-e "s|@RUN@|$RUN|g" -e "s|@SITE@|$SITE|g" "$ROOT/nginx.conf" > "$RUN/nginx.conf"
	nginx -c "$RUN/nginx.conf" -p "$RUN"
	wait_port $HOST $WEB_PORT
	wait_port $HOST $FCGI_PORT
	echo "site: http://$HOST:$WEB_PORT/"
}

stop() {
	[ -f "$RUN/nginx.pid" ] && nginx -c "$RUN/nginx.conf" -p "$RUN" -s stop 2>/dev/null || true
	for p in fastcgi standin; do
		[ -f "$RUN/$p.pid" ] && kill $(cat "$RUN/$p.pid") 2>/dev/null || true
		rm -f "$RUN/$p.pid"
	done
	[ -d "$RUN/pgdata" ] && as_pg "$PGBIN/pg_ctl" -D "$RUN/pgdata" -m fast stop > /dev/null 2>&1 || true
}

case "$1" in
start) build; start ;;
stop) stop ;;
test)
	build; stop
	RUN="$ROOT/run-test"; rm -rf "$RUN"; mkdir -p "$RUN"
	# the tests upload into and change their own copy of the site
	cp -a "$SITE" "$RUN/site"; SITE="$RUN/site"; start
	set +e
	dotnet test "$ROOT/tests/VELNORIA.Tests" --no-build -nologo
	rc=$?
	stop
	exit $rc ;;
*) echo "usage: $0 start|stop|test"; exit 2 ;;
esac

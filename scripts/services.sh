#!/usr/bin/env bash
# Installs (when missing) and starts on localhost what the host and the tests need: PostgreSQL,
# Redis, RabbitMQ and the stub servers (stubs/Servers, http://127.0.0.1:5080). Safe to run again.
set -euo pipefail
cd "$(dirname "$0")/.."

need=()
command -v pg_ctlcluster >/dev/null || need+=(postgresql)
command -v redis-server >/dev/null || need+=(redis-server)
command -v rabbitmq-server >/dev/null || need+=(rabbitmq-server)
command -v amqp-publish >/dev/null || need+=(amqp-tools)
command -v 7zz >/dev/null || need+=(7zip)
if [ ${#need[@]} -gt 0 ]; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -qq
    apt-get install -y -qq "${need[@]}" >/dev/null
fi

# up CHECK PROCESS START: waits until CHECK answers, running START whenever no PROCESS runs
up() {
    for _ in $(seq 1 90); do
        eval "$1" >/dev/null 2>&1 && return 0
        pgrep -f "$2" >/dev/null || eval "$3" >/dev/null 2>&1 || true
        sleep 1
    done
    echo "$2 did not start" >&2; return 1
}

# PostgreSQL: user postgres, password postgres (appsettings.json)
pg_version=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_lsclusters -h | grep -q "^$pg_version main" || pg_createcluster "$pg_version" main >/dev/null
# a server killed with the last session can leave its lock file, or be still going away: start
# only once none of its processes runs
up pg_isready "bin/postgres|^postgres: " "rm -f /var/run/postgresql/.s.PGSQL.*.lock; pg_ctlcluster $pg_version main start"
su postgres -c "psql -qc \"ALTER USER postgres PASSWORD 'postgres'\""

# Redis
up "redis-cli ping" redis-server "redis-server --daemonize yes --dir /tmp"

# RabbitMQ (user guest from localhost)
up "rabbitmqctl -q status" beam.smp "rabbitmq-server -detached"

# Stub servers
curl -s -o /dev/null http://127.0.0.1:5080/ ||
    dotnet build -v q -nologo stubs/Servers/valdaRia.StubServers.csproj -o /tmp/valdaRia-stub-servers >/dev/null
up "curl -s -o /dev/null http://127.0.0.1:5080/" valdaRia.StubServers.dll \
    "nohup dotnet /tmp/valdaRia-stub-servers/valdaRia.StubServers.dll --urls http://127.0.0.1:5080 >/tmp/valdaRia-stub-servers.log 2>&1 &"
echo "services ready: PostgreSQL, Redis, RabbitMQ, stub servers on 127.0.0.1:5080"

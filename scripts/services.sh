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

# PostgreSQL: user postgres, password postgres (appsettings.json)
pg_version=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_lsclusters -h | grep -q "^$pg_version main" || pg_createcluster "$pg_version" main >/dev/null
pg_ctlcluster "$pg_version" main start >/dev/null 2>&1 || true
su postgres -c "psql -qc \"ALTER USER postgres PASSWORD 'postgres'\""

# Redis
redis-cli ping >/dev/null 2>&1 || redis-server --daemonize yes --dir /tmp >/dev/null

# RabbitMQ (user guest from localhost)
if ! rabbitmqctl -q status >/dev/null 2>&1; then
    rabbitmq-server -detached
    for _ in $(seq 1 60); do rabbitmqctl -q await_startup >/dev/null 2>&1 && break; sleep 1; done
fi

# Stub servers
if ! curl -s -o /dev/null http://127.0.0.1:5080/; then
    dotnet build -v q -nologo stubs/Servers/valdaRia.StubServers.csproj -o /tmp/valdaRia-stub-servers >/dev/null
    nohup dotnet /tmp/valdaRia-stub-servers/valdaRia.StubServers.dll --urls http://127.0.0.1:5080 >/tmp/valdaRia-stub-servers.log 2>&1 &
    for _ in $(seq 1 60); do curl -s -o /dev/null http://127.0.0.1:5080/ && break; sleep 1; done
fi
echo "services ready: PostgreSQL, Redis, RabbitMQ, stub servers on 127.0.0.1:5080"

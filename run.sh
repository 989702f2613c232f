#!/usr/bin/env bash
# Brings up what the API needs (MariaDB with the Security schema, the mail stand-in), builds, then
# `./run.sh test` runs every test and `./run.sh start` serves the API on http://127.0.0.1:5000.
set -euo pipefail
export PATH="$PATH:/usr/sbin:/sbin"
cd "$(dirname "$0")"
mkdir -p .run
export MAIL_OUTBOX="$PWD/.run/mail-outbox.jsonl"

if ! command -v mariadbd >/dev/null; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
if ! mariadb-admin ping --silent 2>/dev/null; then
    service mariadb start
fi
mariadb -e "CREATE DATABASE IF NOT EXISTS Security;
    CREATE USER IF NOT EXISTS 'security'@'localhost' IDENTIFIED BY 'security-local';
    GRANT ALL ON Security.* TO 'security'@'localhost';"
mariadb Security < Authentication.DataRepository/Database/Security.sql

dotnet build Security.slnx
mail_api_up() { (exec 3<>/dev/tcp/127.0.0.1/5025) 2>/dev/null; }
if ! mail_api_up; then
    nohup dotnet run --no-build --project stubs -- 5025 > .run/mail-api.log 2>&1 &
    for _ in $(seq 30); do mail_api_up && break; sleep 1; done
fi

case "${1:-}" in
    test) dotnet test Security.slnx --no-build ;;
    start) ASPNETCORE_ENVIRONMENT=Local dotnet run --no-build --project AuthenticationManager.Api --urls http://127.0.0.1:5000 ;;
    *) echo "usage: ./run.sh test|start" >&2; exit 2 ;;
esac

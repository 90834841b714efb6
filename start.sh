#!/usr/bin/env bash
# Installs what is missing, builds, starts PostgreSQL (loading the schema into a new database), Mono's FastCGI
# server and nginx in the background, and prints the page's address.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
packages="mono-devel mono-fastcgi-server4 nginx wkhtmltopdf postgresql poppler-utils curl"
if ! dpkg -s $packages >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends $packages >/dev/null
fi
dotnet build src/PrintBill.csproj -nologo -v q

pg_ctlcluster 15 main start 2>/dev/null || true
until pg_isready -q -h 127.0.0.1; do sleep 1; done
if ! su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = 'cas'\"" | grep -q 1; then
  su postgres -c "psql -q -c \"CREATE ROLE cas LOGIN PASSWORD 'cas'\" -c 'CREATE DATABASE cas OWNER cas'"
  PGPASSWORD=cas psql -q -h 127.0.0.1 -U cas cas -f src/App_Data/schema.sql
fi

pkill -f fastcgi-mono-server4 || true
nginx -s stop -c /tmp/printbill-nginx.conf 2>/dev/null || true
sleep 1
MONO_IOMAP=all nohup fastcgi-mono-server4 --applications=/:"$root/src" --socket=tcp:127.0.0.1:9000 \
  >/tmp/printbill-mono.log 2>&1 &
cat >/tmp/printbill-nginx.conf <<CONF
worker_processes 1;
pid /tmp/printbill-nginx.pid;
error_log /tmp/printbill-nginx-error.log;
events { worker_connections 64; }
http {
  access_log off;
  server {
    listen 127.0.0.1:8080;
    root $root/src;
    location / {
      fastcgi_pass 127.0.0.1:9000;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
nginx -c /tmp/printbill-nginx.conf
for i in $(seq 1 120); do
  curl -sf -o /dev/null http://127.0.0.1:8080/Billing/PrintBill.aspx && break
  sleep 1
done
echo "PrintBill is running: http://127.0.0.1:8080/Billing/PrintBill.aspx"

#!/usr/bin/env bash
# 启动测试与本机运行所需的主机服务与替身 (以 root 运行, 软件包需已安装: redis-server memcached mariadb-server):
# Redis (6379), memcached (11211), MariaDB (3306, karaok), 云平台替身 (80/443/8888)
set -u
cd "$(dirname "$0")/.."
redis-cli -p 6379 ping >/dev/null 2>&1 || redis-server --bind 127.0.0.1 --port 6379 --dir /tmp --save "" --daemonize yes >/dev/null
pgrep -x memcached >/dev/null || memcached -d -u root -l 127.0.0.1 -p 11211
bash stubs/db/start-mariadb.sh || { echo "MariaDB start failed"; exit 1; }
bash stubs/CloudStandIn/start.sh || { echo "cloud stand-in start failed"; exit 1; }

#!/usr/bin/env bash
# 启动测试与本机运行所需的主机服务与替身 (以 root 运行, 软件包需已安装: redis-server memcached mariadb-server):
# Redis (6379), memcached (11211), MariaDB (3306, karaok), 云平台替身 (80/443/8888);
# 004 心跳的组播地址 233.0.0.1 经本机回环 (lo) 发送, 不出本机
set -u
cd "$(dirname "$0")/.."
command -v ip >/dev/null 2>&1 || apt-get install -y -qq iproute2 >/dev/null
ip link set lo multicast on && ip route replace 233.0.0.1/32 dev lo || { echo "multicast route on lo failed"; exit 1; }
redis-cli -p 6379 ping >/dev/null 2>&1 || redis-server --bind 127.0.0.1 --port 6379 --dir /tmp --save "" --daemonize yes >/dev/null
pgrep -x memcached >/dev/null || memcached -d -u root -l 127.0.0.1 -p 11211
bash stubs/db/start-mariadb.sh || { echo "MariaDB start failed"; exit 1; }
bash stubs/CloudStandIn/start.sh || { echo "cloud stand-in start failed"; exit 1; }

#!/usr/bin/env bash
# 替身: KTV 主机上的 karaok 数据库 (dbtype 2 = MySQL) -> 本机 MariaDB, 127.0.0.1:3306.
# 用法: stubs/db/start-mariadb.sh [thunder.ini 的目录, 默认 <仓库>/bin]
# - MariaDB 自己的数据目录 (lower_case_table_names=1 只能在初始化时定, 所以不用 Debian 装好的那个),
#   root 时在 /var/lib/mysql-cloud, 否则在 /tmp/mysql-cloud-<用户>; 已在运行就直接用.
# - 每次重建 karaok 库: 点播系统的表 (ktv-host.sql), 再按 008 CreateDatabase 的做法装入 008 的资源
#   MySqlCreateMusic (按 "GO" 切批), MySqldropproc (整个一次), MysqlCreateProc (按 "GO" 切批).
# - 用户 cloud / 密码 cloud, 对 karaok 有全部权限; 把 [MainServer] 写入 C:\thunder\thunder.ini 与 c:\thunder\thunder.ini.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
repo=$(cd "$here/../.." && pwd)
out=${1:-$repo/bin}
res=$repo/008_CloudSetApp/src/Resources

if ! command -v mariadbd >/dev/null 2>&1; then
    [ "$(id -u)" = 0 ] || { echo "mariadb-server is not installed (apt-get install mariadb-server)" >&2; exit 1; }
    export DEBIAN_FRONTEND=noninteractive
    apt-get install -y -qq mariadb-server >/dev/null 2>&1 || { apt-get update -qq && apt-get install -y -qq mariadb-server >/dev/null; }
fi

me=$(id -un)
if [ "$(id -u)" = 0 ]; then base=/var/lib/mysql-cloud; runas=mysql; else base=/tmp/mysql-cloud-$me; runas=$me; fi
sock=$base/run/mysqld.sock
cnf=$base/my.cnf
mkdir -p "$base/run"
cat > "$cnf.new" <<EOF
[mysqld]
user=$runas
datadir=$base/data
socket=$sock
pid-file=$base/run/mysqld.pid
log-error=$base/run/mariadbd.err
port=3306
bind-address=127.0.0.1
skip-name-resolve
lower_case_table_names=1
local_infile=ON
character-set-server=utf8mb4
collation-server=utf8mb4_general_ci
# MySql.Data: 排序规则都要有编号; 不带 UTF8_IS_UTF8MB3, 连接串的 CharSet=utf8 即 utf8mb4
old_mode=NO_NULL_COLLATION_IDS
skip-log-bin
innodb_buffer_pool_size=64M
[client]
socket=$sock
default-character-set=utf8mb4
EOF
[ "$runas" = mysql ] && chown -R mysql:mysql "$base/run"

alive() { mariadb-admin --defaults-file="$cnf" -u"$me" ping >/dev/null 2>&1; }
changed=1; cmp -s "$cnf.new" "$cnf" && changed=0
if [ $changed = 1 ] && [ -f "$cnf" ] && alive; then
    mariadb-admin --defaults-file="$cnf" -u"$me" shutdown
fi
mv "$cnf.new" "$cnf"

if ! alive; then
    # 3306 被 Debian 包自带的服务占着时先停它 (它的数据目录大小写敏感, 不能用)
    if (exec 3<>/dev/tcp/127.0.0.1/3306) 2>/dev/null; then
        mariadb-admin --socket=/run/mysqld/mysqld.sock -uroot shutdown 2>/dev/null || service mariadb stop >/dev/null 2>&1 || true
        for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/3306) 2>/dev/null || break; sleep 0.2; done
    fi
    if [ ! -d "$base/data/mysql" ]; then
        rm -rf "$base/data"
        mariadb-install-db --defaults-file="$cnf" --auth-root-authentication-method=socket \
            --auth-root-socket-user="$me" --skip-test-db >"$base/install.log" 2>&1 \
            || { cat "$base/install.log" >&2; exit 1; }
    fi
    setsid mariadbd --defaults-file="$cnf" </dev/null >/dev/null 2>&1 &
    for i in $(seq 150); do alive && break; sleep 0.2; done
    alive || { tail -20 "$base/run/mariadbd.err" >&2; exit 1; }
fi

sql() { mariadb --defaults-file="$cnf" -u"$me" "$@"; }
sql <<'EOF'
drop database if exists karaok;
create database karaok default character set utf8mb4 collate utf8mb4_general_ci;
create user if not exists 'cloud'@'127.0.0.1' identified by 'cloud';
create user if not exists 'cloud'@'localhost' identified by 'cloud';
alter user 'cloud'@'127.0.0.1' identified by 'cloud';
alter user 'cloud'@'localhost' identified by 'cloud';
grant all privileges on karaok.* to 'cloud'@'127.0.0.1';
grant all privileges on karaok.* to 'cloud'@'localhost';
EOF
sql karaok < "$here/ktv-host.sql"

# 008 CreateDatabase 的执行方式: Split(new[]{"GO"}, RemoveEmptyEntries) 后每批一次 ExecuteSql;
# 这里每批原样作为一条语句交给 mariadb 客户端 (delimiter 换成批内没有的记号)
batches() {
    python3 - "$1" "$2" <<'EOF'
import sys
mode, path = sys.argv[1], sys.argv[2]
text = open(path, encoding='utf-8-sig').read()
parts = [p for p in text.split('GO') if p != ''] if mode == 'split' else [text]
for p in parts:
    if p.strip() == '' or '$$' in p:
        sys.exit('%s: a batch that 008 could not run: %r' % (path, p[:80]))
    sys.stdout.write('delimiter $$\n' + p + '\n$$\ndelimiter ;\n')
EOF
}
batches split "$res/MySqlCreateMusic.sql" | sql karaok
batches whole "$res/MySqldropproc.sql" | sql karaok
batches split "$res/MysqlCreateProc.sql" | sql karaok

mkdir -p "$out"
for f in 'C:\thunder\thunder.ini' 'c:\thunder\thunder.ini'; do
    printf '[MainServer]\r\nDataBaseServerIp=127.0.0.1\r\nUserName=cloud\r\nPassword=cloud\r\n' > "$out/$f"
done
echo "MariaDB karaok ready on 127.0.0.1:3306 (user cloud); thunder.ini in $out"

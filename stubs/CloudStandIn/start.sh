#!/usr/bin/env bash
# 启动云平台替身 (CloudStandIn): HTTP 80 与点播盒 API 8888, stunnel4 在 443 上提供 TLS (运行时生成的证书, 对系统与 Mono 受信),
# 并把云端主机名写入 /etc/hosts 指向 127.0.0.1. 以 root 运行; 可重复运行 (重启替身与 stunnel). 替身应答后返回.
# 状态 (会话, 下载记录, 上传, 点歌次数, 日志) 保存在 $STANDIN_STATE (缺省 /var/lib/cloud-standin), 重启后保留.
set -eu
here="$(cd "$(dirname "$0")" && pwd)"
root="$(cd "$here/../.." && pwd)"
run="${STANDIN_STATE:-/var/lib/cloud-standin}"
hosts="service.cloud-api.example api.cloud-api.example open.cloud-api.example v1.cloud-api.example log.cloud-api.example download.cloud-api.example upload.cloud-api.example"
export DEBIAN_FRONTEND=noninteractive DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

need=""
command -v stunnel4 >/dev/null 2>&1 || need="$need stunnel4"
command -v update-ca-certificates >/dev/null 2>&1 || need="$need ca-certificates"
command -v openssl >/dev/null 2>&1 || need="$need openssl"
command -v cert-sync >/dev/null 2>&1 || need="$need ca-certificates-mono"
command -v curl >/dev/null 2>&1 || need="$need curl"
if [ -n "$need" ]; then
    apt-get update -qq && apt-get install -y -qq $need >/dev/null
fi

# 构建, 再复制到运行目录 (之后重建 bin/ 不会改动运行中的程序集)
mkdir -p "$run/app" "$run/tls"
dotnet build "$here/CloudStandIn.csproj" -nologo -v q >"$run/build.log" 2>&1 || { cat "$run/build.log"; exit 1; }
cp "$root"/bin/*.dll "$root"/bin/CloudStandIn.exe "$root"/bin/CloudStandIn.exe.config "$run/app/"

# /etc/hosts: 先去掉旧行再追加 (原地写, /etc/hosts 可能是挂载文件)
marker="# cloud stand-in"
kept="$(grep -v "$marker" /etc/hosts || true)"
printf '%s\n127.0.0.1 %s %s\n' "$kept" "$hosts" "$marker" >/etc/hosts

# 证书: 自建 CA 签发服务器证书 (各主机名与 127.0.0.1), CA 加入系统与 Mono 的受信列表
if [ ! -s "$run/tls/server.pem" ]; then
    cd "$run/tls"
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Cloud stand-in CA" -keyout ca.key -out ca.crt \
        -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -subj "/CN=service.cloud-api.example" -keyout server.key -out server.csr 2>/dev/null
    san="IP:127.0.0.1"
    for h in $hosts; do san="$san,DNS:$h"; done
    printf 'subjectAltName=%s\nextendedKeyUsage=serverAuth\nbasicConstraints=CA:FALSE\n' "$san" >server.ext
    openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 3650 -extfile server.ext -out server.crt 2>/dev/null
    cat server.crt server.key >server.pem
    chmod 600 server.pem server.key ca.key
    cd - >/dev/null
fi
if ! cmp -s "$run/tls/ca.crt" /usr/local/share/ca-certificates/cloud-standin-ca.crt; then
    cp "$run/tls/ca.crt" /usr/local/share/ca-certificates/cloud-standin-ca.crt
    update-ca-certificates >/dev/null 2>&1
    cert-sync /etc/ssl/certs/ca-certificates.crt >/dev/null 2>&1
fi

# 停掉本脚本上次启动的进程 (按 pid 文件)
for p in standin stunnel; do
    if [ -s "$run/$p.pid" ]; then kill "$(cat "$run/$p.pid")" 2>/dev/null || true; rm -f "$run/$p.pid"; fi
done
sleep 1

cd "$root/bin"   # 此处有 stubs/db/start-mariadb.sh 写的 C:\thunder\thunder.ini
setsid nohup mono "$run/app/CloudStandIn.exe" --data "$here/data" --state "$run" --ports 80,8888 </dev/null >"$run/standin.log" 2>&1 &
echo $! >"$run/standin.pid"

cat >"$run/stunnel.conf" <<EOF
pid = $run/stunnel.pid
output = $run/stunnel.log
[https]
accept = 443
connect = 127.0.0.1:80
cert = $run/tls/server.pem
EOF
stunnel4 "$run/stunnel.conf" </dev/null >/dev/null 2>&1

for i in $(seq 1 60); do
    if curl -sf "http://service.cloud-api.example/MusicService.aspx?op=cloudextension" >/dev/null \
        && curl -sf "https://service.cloud-api.example/OpenService.aspx?op=hello" >/dev/null; then
        echo "cloud stand-in up: http :80, :8888, https :443 (log $run/standin.log)"
        exit 0
    fi
    sleep 1
done
echo "cloud stand-in did not answer"; cat "$run/standin.log" "$run/stunnel.log" 2>/dev/null; exit 1

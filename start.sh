#!/usr/bin/env bash
# 启动 Raldabex：fastcgi-mono-server4 在 nginx 之后，都只监听 127.0.0.1，前台运行，退出时一起停止。
# 用法：./start.sh [端口]（或 PORT=端口），默认 8080；SITE=网站目录，默认本目录下的 Site。
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
port=${1:-${PORT:-8080}}
site=$(cd "${SITE:-$here/Site}" && pwd)

# 需要时编译
if [ ! -f "$site/bin/Raldabex.dll" ]; then
  dotnet build "$here/Raldabex.csproj" -c Release
  [ "$site" = "$here/Site" ] || cp -r "$here/Site/bin" "$site/"
fi

# 没有数据库时按结构新建
db="$site/Common/Database/Raldabex.db"
[ -f "$db" ] || sqlite3 "$db" < "$site/Common/Database/Raldabex.sql"

run=$(mktemp -d)
cat > "$run/nginx.conf" <<CONF
daemon off;
user $(id -un);
worker_processes 1;
pid $run/nginx.pid;
error_log stderr;
events { worker_connections 256; }
http {
  include /etc/nginx/mime.types;
  access_log off;
  client_max_body_size 32m;
  client_body_temp_path $run/body;
  fastcgi_temp_path $run/fastcgi;
  proxy_temp_path $run/proxy;
  uwsgi_temp_path $run/uwsgi;
  scgi_temp_path $run/scgi;
  server {
    listen 127.0.0.1:$port;
    root $site;
    location ^~ /Common/Database/ { deny all; }
    location = /Common/Editor/FCKeditor/editor/fckeditor.html { alias $here/stubs/fckeditor.html; }
    location = /Service/Raldabex_Update_List.xml { alias $here/stubs/Raldabex_Update_List.xml; }
    location = / { rewrite ^ /Default.aspx last; }
    location ~ (\.aspx|^/Manage/)$ {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass unix:$run/mono.sock;
    }
  }
}
CONF

fastcgi-mono-server4 /applications=/:"$site" /socket=unix:"$run/mono.sock" &
mono=$!
nginx -c "$run/nginx.conf" -p "$run" &
web=$!
trap 'kill $mono $web 2>/dev/null; wait 2>/dev/null; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM
echo "Raldabex: http://127.0.0.1:$port/"
wait -n

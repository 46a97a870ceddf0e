#!/bin/bash
# Serves a copy of the example site, with the library built by `dotnet build`, on
# http://127.0.0.1:PORT/ (default 8080): fastcgi-mono-server4 on PORT+1 behind nginx. A second
# argument names the folder for the copy (default: a new temporary one). Stops on TERM or Ctrl-C.
set -euo pipefail
port=${1:-8080}
root=$(cd "$(dirname "$0")/.." && pwd)
site=${2:-$(mktemp -d)}
mkdir -p "$site" && site=$(cd "$site" && pwd)
cp -r "$root/example/." "$site/"
mkdir -p "$site/bin" "$site/nginx"
cp "$root"/src/bin/Debug/net48/*.dll "$site/bin/"
cat > "$site/nginx/nginx.conf" << CONF
pid $site/nginx/nginx.pid;
error_log $site/nginx/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $site/nginx;
    fastcgi_temp_path $site/nginx;
    server {
        listen 127.0.0.1:$port;
        location / {
            root $site;
            fastcgi_pass 127.0.0.1:$((port + 1));
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
fastcgi-mono-server4 /applications=/:"$site"/ /socket=tcp:127.0.0.1:$((port + 1)) &
nginx -e "$site/nginx/error.log" -p "$site/nginx" -c "$site/nginx/nginx.conf" -g "daemon off;" &
trap 'kill $(jobs -p) 2> /dev/null' EXIT
trap exit TERM INT
echo "Serving $site on http://127.0.0.1:$port/"
wait

#!/bin/bash
# serve.sh SITE PORT: serves the ASP.NET site folder SITE on http://127.0.0.1:PORT with
# Mono's FastCGI server behind nginx, until stopped (TERM or Ctrl-C stops both).
site=$(cd "$1" && pwd) && port=$2 || exit 2
tmp=$(mktemp -d)
cat > "$tmp/nginx.conf" <<CONF
user $(id -un);
daemon off;
pid $tmp/nginx.pid;
error_log $tmp/error.log;
events {}
http {
    access_log off;
    client_max_body_size 1g;
    client_body_temp_path $tmp/body;
    fastcgi_temp_path $tmp/fastcgi;
    server {
        listen 127.0.0.1:$port;
        root $site;
        index Default.aspx;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass unix:$tmp/fastcgi.socket;
        }
    }
}
CONF
fastcgi-mono-server4 /applications=/:"$site" /socket=unix:"$tmp/fastcgi.socket" &
mono_pid=$!
nginx -p "$tmp" -e "$tmp/error.log" -c "$tmp/nginx.conf" &
nginx_pid=$!
trap 'kill $mono_pid $nginx_pid 2>/dev/null; wait; rm -rf "$tmp"' EXIT
trap 'exit 0' INT TERM
wait -n

#!/usr/bin/env bash
# Builds the site, starts MariaDB with the WebAdmin schema, fastcgi-mono-server4 and nginx in the background,
# writes their process ids to .run/pids and prints the page's address.
set -e
cd "$(dirname "$0")"
R=$PWD/.run
W=$PWD/src/_Web
dotnet build -nologo -v q Security.csproj >/dev/null
mkdir -p "$R"
[ -d "$R/db" ] || mariadb-install-db --datadir="$R/db" --user=root >"$R/install.log" 2>&1
mariadbd --datadir="$R/db" --user=root --socket="$R/sock" --port=3307 --bind-address=127.0.0.1 --skip-name-resolve >"$R/mariadb.log" 2>&1 &
echo $! >"$R/pids"
until mariadb -S "$R/sock" -uroot -e "SELECT 1" >/dev/null 2>&1; do sleep 1; done
mariadb -S "$R/sock" -uroot -e "CREATE DATABASE IF NOT EXISTS WebAdmin; CREATE USER IF NOT EXISTS webadmin@'127.0.0.1' IDENTIFIED BY 'webadmin'; GRANT ALL ON WebAdmin.* TO webadmin@'127.0.0.1';"
mariadb -S "$R/sock" -uroot WebAdmin <db/schema.sql
fastcgi-mono-server4 /applications=/:"$W" /socket=tcp:127.0.0.1:9000 >"$R/fastcgi.log" 2>&1 &
echo $! >>"$R/pids"
cat >"$R/nginx.conf" <<CONF
daemon off;
pid $R/nginx.pid;
error_log stderr;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:8080;
        location / {
            root $W;
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
        }
    }
}
CONF
nginx -p "$R" -c "$R/nginx.conf" 2>"$R/nginx.log" &
echo $! >>"$R/pids"
echo "http://127.0.0.1:8080/validatebackoffice.aspx"

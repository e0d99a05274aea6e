#!/usr/bin/env bash
# ./run.sh test  - builds everything and runs all tests
# ./run.sh start - builds and serves the host example on http://127.0.0.1:8080/
# Both install what is missing (Debian packages, npm packages) and start MariaDB with the module's schema.
set -euo pipefail
cd "$(dirname "$0")"
export MSBUILDDISABLENODEREUSE=1 DOTNET_CLI_USE_MSBUILD_SERVER=0 DOTNET_CLI_TELEMETRY_OPTOUT=1
module=002_ObdanorModulesMineZo

install() { # command package...
  command -v "$1" >/dev/null || { apt-get update -qq; DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${@:2}" >/dev/null; }
}

database() {
  install mariadbd mariadb-server
  if ! mariadb -e 'select 1' >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    (mariadbd --user=mysql --bind-address=127.0.0.1 >/tmp/mariadb.log 2>&1 &)
    for _ in $(seq 60); do mariadb -e 'select 1' >/dev/null 2>&1 && break; sleep 1; done
  fi
  mariadb -e "CREATE DATABASE IF NOT EXISTS minezo;
    CREATE USER IF NOT EXISTS 'minezo'@'localhost' IDENTIFIED BY 'minezo';
    GRANT ALL ON minezo.* TO 'minezo'@'localhost';"
  mariadb minezo < $module/src/Schema.sql
}

build() {
  install mono mono-complete
  dotnet build MineZo.slnx -nodeReuse:false -p:UseSharedCompilation=false -v q -nologo
}

site() { # folder crm-data-file: the host example with the module laid out as DNN keeps it
  local dir=$1 desk=$1/DesktopModules/MineZo
  rm -rf "$dir"; mkdir -p "$dir/bin" "$dir/App_Data" "$dir/Scripts" "$desk/Scripts"
  cp stubs/host/*.aspx stubs/host/web.config "$dir/"
  cp $module/src/*.ascx "$desk/"; cp -r $module/src/App_LocalResources "$desk/"
  cp $module/bin/Debug/net48/*.dll "$dir/bin/"
  cp "$2" "$dir/App_Data/crm.xml"
  (cd stubs/host && npm install --silent --no-audit --no-fund >/dev/null)
  cp stubs/host/node_modules/jquery/dist/jquery.min.js "$dir/Scripts/jquery.js"
  cp stubs/host/node_modules/jquery.cookie/jquery.cookie.js "$desk/Scripts/"
}

case "${1:-}" in
  test)
    database; build; site .site-test tests/MineZo.Tests/crm-test.xml
    dotnet test tests/MineZo.Tests --no-build -nodeReuse:false -v q --nologo ;;
  start)
    install fastcgi-mono-server4 mono-fastcgi-server4; install nginx nginx
    database; build; site .site stubs/Microsoft.Xrm.Sdk/sample-crm.xml
    mkdir -p .site/nginx
    cat > .site/nginx/nginx.conf <<CONF
daemon off; pid $PWD/.site/nginx/nginx.pid; error_log $PWD/.site/nginx/error.log;
events {}
http {
  client_body_temp_path $PWD/.site/nginx; access_log off;
  server {
    listen 127.0.0.1:8080; root $PWD/.site;
    location /Scripts/ {} location /DesktopModules/MineZo/Scripts/ {}
    location / { fastcgi_pass 127.0.0.1:9000; include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO ""; fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name; }
  }
}
CONF
    fastcgi-mono-server4 /applications=/:"$PWD/.site" /socket=tcp:127.0.0.1:9000 &
    nginx -c "$PWD/.site/nginx/nginx.conf" &
    echo "Serving the host example: open http://127.0.0.1:8080/"
    wait ;;
  *) sed -n '2,4p' "$0"; exit 2 ;;
esac

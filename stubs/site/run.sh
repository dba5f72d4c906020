#!/bin/bash
# Starts the stand-in Umbraco 4 site with one part of the plug-in: stubs/site/run.sh PART [PORT]
# (PART is 001_umbraco or 002_MediaImporter; PORT defaults to 8080), in the foreground until stopped.
set -e
part=${1:?usage: stubs/site/run.sh 001_umbraco|002_MediaImporter [PORT]}
port=${2:-8080}
here=$(cd "$(dirname "$0")" && pwd)
root=$(cd "$here/../.." && pwd)
site=$root/.site/$part

rm -rf "$site"
mkdir -p "$site/umbraco/dialogs" "$site/umbraco/images/importMedia" "$site/config" "$site/import" "$site/media"
dotnet build "$root/$part" -c Release -o "$site/bin" -v q -nologo
cp -r "$here/web.config" "$here/Global.asax" "$here/umbraco" "$site/"
password=$(od -An -N9 -tx1 /dev/urandom | tr -d ' \n')
sed -i "s/password=\"\"/password=\"$password\"/" "$site/web.config"
cp $(find "$root/$part/src" -name ImportMedia.aspx) "$site/umbraco/dialogs/"
cp $(find "$root/$part/src" -name importMedia.config) "$site/config/"
cp $(find "$root/$part/src" -name '*.png') "$site/umbraco/images/importMedia/"
cat > "$site/nginx.conf" <<CONF
# the workers run as the user who started the site: only that user may write to the FastCGI socket
user root;
pid nginx.pid;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:$port;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass unix:$site/fastcgi.socket;
        }
    }
}
CONF

trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap exit INT TERM
fastcgi-mono-server4 --applications=/:"$site" --socket=unix --filename="$site/fastcgi.socket" &
nginx -p "$site" -e stderr -c nginx.conf -g 'daemon off;' &
echo "Media page: http://127.0.0.1:$port/umbraco/media.aspx"
echo "Sign in as admin, password $password"
echo "Import folder: $site/import/"
wait

#!/usr/bin/env bash
# 启动示例站点（先 dotnet build CALVADOR.sln）：SQL Server 替身（127.0.0.1:14330）、
# mono-fastcgi-server4（127.0.0.1:9000）和 nginx（127.0.0.1:8080），Ctrl-C 结束三者
set -e
cd "$(dirname "$0")/.."
mono stubs/SqlServerStandIn/bin/Debug/net48/SqlServerStandIn.exe 127.0.0.1 14330 CALVADOR.Model/schema.sql &
fastcgi-mono-server4 /applications=/:"$PWD/example" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD/example" -c nginx.conf &
trap 'kill $(jobs -p)' INT TERM EXIT
wait

#!/usr/bin/env bash
# 安装并启动测试与示例要用的服务：Mono、MariaDB（库 zalbeno 与表）、ICC 平台替身。可重复运行。
set -e
cd "$(dirname "$0")"

if ! command -v mono >/dev/null || ! command -v mcs >/dev/null || ! command -v mysqld >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel mariadb-server
fi

if ! mysqladmin ping --silent >/dev/null 2>&1; then
  service mariadb start
fi

mysql -e "CREATE DATABASE IF NOT EXISTS zalbeno;
  CREATE USER IF NOT EXISTS 'zalbeno'@'127.0.0.1' IDENTIFIED BY 'zalbeno';
  GRANT ALL ON zalbeno.* TO 'zalbeno'@'127.0.0.1';"
mysql zalbeno < db/schema.sql

# ICC 平台替身：端口不通时编译并在后台启动
ICC_PORT=18931
if ! (exec 3<>/dev/tcp/127.0.0.1/$ICC_PORT) 2>/dev/null; then
  mcs -out:stubs/IccStub.exe stubs/IccStub.cs
  nohup mono stubs/IccStub.exe $ICC_PORT >/dev/null 2>&1 &
  for i in $(seq 50); do
    (exec 3<>/dev/tcp/127.0.0.1/$ICC_PORT) 2>/dev/null && break
    sleep 0.2
  done
fi

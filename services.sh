#!/usr/bin/env bash
# 安装并启动测试与示例要用的服务：Mono、MariaDB（库 zalbeno 与表）。可重复运行。
set -e
cd "$(dirname "$0")"

if ! command -v mono >/dev/null || ! command -v mcs >/dev/null || ! command -v mysqld >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel mariadb-server
fi

if ! mysqladmin ping --silent 2>/dev/null; then
  service mariadb start
fi

mysql -e "CREATE DATABASE IF NOT EXISTS zalbeno;
  CREATE USER IF NOT EXISTS 'zalbeno'@'127.0.0.1' IDENTIFIED BY 'zalbeno';
  GRANT ALL ON zalbeno.* TO 'zalbeno'@'127.0.0.1';"
mysql zalbeno < db/schema.sql

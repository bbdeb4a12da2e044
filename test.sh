#!/bin/bash
# Starts MariaDB when it is not running, creates the database afresh, loads src/Schema.sql and
# runs the tests.
set -e
cd "$(dirname "$0")"
mysqladmin ping >/dev/null 2>&1 || service mariadb start
mysql -uroot <<'SQL'
DROP DATABASE IF EXISTS sync;
CREATE DATABASE sync;
CREATE OR REPLACE USER 'sync'@'127.0.0.1' IDENTIFIED BY 'sync';
GRANT ALL ON sync.* TO 'sync'@'127.0.0.1';
SQL
mysql -uroot sync < src/Schema.sql
dotnet test tests

#!/usr/bin/env bash
# Starts what the program talks to on this machine, and does nothing where it already runs:
# MariaDB with the nlm database, its user and the processing_list table, and the mail server
# (Debian's python3-aiosmtpd) on 127.0.0.1:2525, which keeps each message as a file in work/mail/new.
set -e
cd "$(dirname "$0")"
mkdir -p work/mail/tmp work/mail/new work/mail/cur
mysqladmin ping >/dev/null 2>&1 || service mariadb start >/dev/null
mysql -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS nlm;
CREATE USER IF NOT EXISTS 'nlm'@'localhost' IDENTIFIED BY 'nlm';
GRANT ALL ON nlm.* TO 'nlm'@'localhost';
SQL
mysql -uroot nlm < src/database/processing_list.sql
if ! (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null; then
  nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$PWD/work/mail" >work/smtp.log 2>&1 &
  for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null && break; sleep 0.2; done
fi

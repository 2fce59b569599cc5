#!/usr/bin/env bash
# Starts RabbitMQ on this machine and gives pegasususer the password in $MQ_PASSWORD_localhost.
set -e
: "${MQ_PASSWORD_localhost:?is not set}"
if ! rabbitmqctl status >/dev/null 2>&1; then
  command -v rabbitmq-server >/dev/null ||
    { apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y rabbitmq-server; }
  rabbitmq-server -detached
  until rabbitmqctl await_startup >/dev/null 2>&1; do sleep 2; done
fi
rabbitmqctl add_user pegasususer "$MQ_PASSWORD_localhost" 2>/dev/null ||
  rabbitmqctl change_password pegasususer "$MQ_PASSWORD_localhost"
rabbitmqctl set_permissions -p / pegasususer '.*' '.*' '.*'

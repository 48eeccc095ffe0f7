#!/bin/bash
# Starts the hosts the program and the tests need, all on 127.0.0.1: Redis, RabbitMQ (with the
# user and password of App.config's rabbitmq_user / rabbitmq_password and the virtual host that
# RabbitProducerToPcStation names), the FTP host, Xvfb :99,
# and the back-end / file-server stand-in (stubs/BackendStandIn). Also leaves in Mono's registry
# the keys that Windows has (the .NET Framework version an installer writes, and the Run key that
# the start-up registration writes to). Safe to run again.
set -e
cd "$(dirname "$0")/.."
mkdir -p run
redis-cli -p 6379 ping >/dev/null 2>&1 || redis-server --port 6379 --daemonize yes --save "" --dir "$PWD/run" >/dev/null
if ! rabbitmqctl status >/dev/null 2>&1; then
  rabbitmq-server -detached >/dev/null 2>&1 || true
  for i in $(seq 1 120); do rabbitmqctl status >/dev/null 2>&1 && break; sleep 1; done
  rabbitmqctl await_startup --timeout 120 >/dev/null
fi
rabbitmqctl list_vhosts | grep -qx CorrectCommonVirtualhost || rabbitmqctl add_vhost CorrectCommonVirtualhost >/dev/null
rabbitmqctl list_users | grep -q '^admin' || rabbitmqctl add_user admin '<rabbitmq-password>' >/dev/null
rabbitmqctl set_permissions -p CorrectCommonVirtualhost admin '.*' '.*' '.*' >/dev/null
if ! (exec 3<>/dev/tcp/127.0.0.1/2121) 2>/dev/null; then
  nohup /usr/bin/python3 hosts/ftpserver.py run/ftp 2121 > run/ftp.log 2>&1 &
fi
if ! pgrep -x Xvfb >/dev/null; then
  nohup Xvfb :99 -screen 0 1280x800x24 > run/xvfb.log 2>&1 &
fi
if ! (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null; then
  dotnet build stubs/BackendStandIn -nologo -v q >/dev/null
  nohup dotnet stubs/BackendStandIn/bin/Debug/net10.0/BackendStandIn.dll --urls http://127.0.0.1:5080 --store run/store > run/standin.log 2>&1 &
fi
reg=/etc/mono/registry/LocalMachine/software/microsoft
mkdir -p "$reg/net framework setup/ndp/v4/full" "$reg/windows/currentversion/run"
[ -f "$reg/net framework setup/ndp/v4/full/values.xml" ] || echo '<values><value name="Version" type="string">4.8.04084</value></values>' > "$reg/net framework setup/ndp/v4/full/values.xml"
[ -f "$reg/windows/currentversion/run/values.xml" ] || echo '<values></values>' > "$reg/windows/currentversion/run/values.xml"
for port in 2121 5080; do
  for i in $(seq 1 100); do (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
done

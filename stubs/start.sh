#!/usr/bin/env bash
# Starts the stand-ins on 127.0.0.1 in the background and returns once each answers;
# one already up is left as it is. Their process ids go to $STUBS/pids.
#   Amazon SNS: moto's server, port 5000, with a GCM and an APNS platform application and a topic
#   SMTP: aiosmtpd (Debian's python3), port 2525, keeping each message in the Maildir $STUBS/mail
#   KAP and Plivo SMS APIs: stubs/sms_api.py, port 80, recording each message in $STUBS/sms.jsonl
set -e
STUBS=/tmp/backend-stubs
mkdir -p $STUBS
cd "$(dirname "$0")"

start() { # port, command...
  local port=$1; shift
  if ! (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; then
    "$@" > $STUBS/$port.log 2>&1 &
    echo $! >> $STUBS/pids
    for i in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && return; sleep 0.2; done
    echo "port $port does not answer: see $STUBS/$port.log" >&2; return 1
  fi
}

start 5000 moto_server -H 127.0.0.1 -p 5000
start 2525 /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox $STUBS/mail
start 80 python3 sms_api.py kap-user kap-password PLIVOAUTHID plivo-token $STUBS/sms.jsonl

export AWS_ACCESS_KEY_ID=test AWS_SECRET_ACCESS_KEY=test AWS_DEFAULT_REGION=us-east-1
sns="aws --endpoint-url http://127.0.0.1:5000 sns"
$sns create-platform-application --name backend-gcm --platform GCM --attributes PlatformCredential=key > /dev/null
$sns create-platform-application --name backend-apns --platform APNS --attributes PlatformCredential=key,PlatformPrincipal=cert > /dev/null
$sns create-topic --name backend-topic > /dev/null

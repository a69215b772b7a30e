"""Stand-in for the KAP and Plivo SMS HTTP APIs, our own small replacement for tests and tries.

Usage: python3 sms_api.py KAP_USER KAP_PASSWORD PLIVO_AUTH_ID PLIVO_AUTH_TOKEN RECORD_FILE
Serves on 127.0.0.1:80 and appends each accepted message to RECORD_FILE as one JSON line.
"""
import base64, json, re, sys, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

KAP_USER, KAP_PASSWORD, PLIVO_ID, PLIVO_TOKEN, RECORD = sys.argv[1:6]
NUMBER = re.compile(r"^\+?\d+$")


def record(**message):
    with open(RECORD, "a") as f:
        f.write(json.dumps(message) + "\n")


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body, kind):
        data = body.encode()
        self.send_response(status)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        url = urlsplit(self.path)
        if url.path != "/api/v3/sendsms/plain":
            return self.answer(404, "not found", "text/plain")
        query = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        numbers = [n for n in query.get("GSM", "").split(",") if n]
        if query.get("username") != KAP_USER or query.get("password") != KAP_PASSWORD:
            statuses = {n: "-5" for n in numbers or [""]}
        elif not numbers:
            statuses = {"": "-6"}
        else:
            statuses = {n: "0" if NUMBER.match(n) else "-13" for n in numbers}
        results = "".join(
            "<result><status>%s</status><messageid>%s</messageid><destination>%s</destination></result>"
            % (s, uuid.uuid4().int % 10**12 if s == "0" else "", n) for n, s in statuses.items())
        accepted = [n for n, s in statuses.items() if s == "0"]
        if accepted:
            record(api="kap", sender=query.get("sender"), numbers=accepted, text=query.get("SMSText"), type=query.get("type"))
        self.answer(200, "<results>%s</results>" % results, "text/xml")

    def do_POST(self):
        match = re.fullmatch(r"/v1/Account/([^/]+)/Message/", self.path)
        if not match:
            return self.answer(404, "not found", "text/plain")
        expected = "Basic " + base64.b64encode(("%s:%s" % (PLIVO_ID, PLIVO_TOKEN)).encode()).decode()
        if self.headers.get("Authorization") != expected or match.group(1) != PLIVO_ID:
            return self.answer(401, "Could not verify your access level for that URL.", "text/plain")
        body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
        missing = [k for k in ("src", "dst", "text") if not body.get(k)]
        if missing:
            return self.answer(400, json.dumps({"api_id": str(uuid.uuid4()), "error": "%s is required" % missing[0]}), "application/json")
        numbers = body["dst"].split("<")
        record(api="plivo", src=body["src"], numbers=numbers, text=body["text"], type=body.get("type"))
        self.answer(202, json.dumps({"api_id": str(uuid.uuid4()), "message": "message(s) queued",
                                     "message_uuid": [str(uuid.uuid4()) for _ in numbers]}), "application/json")


ThreadingHTTPServer(("127.0.0.1", 80), Handler).serve_forever()

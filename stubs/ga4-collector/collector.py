#!/usr/bin/env python3
# STAND-IN for the GA4 Measurement Protocol collect endpoint, for runs on this machine only.
# It accepts POST /mp/collect with a JSON body holding client_id and a non-empty events array,
# answers 204 (400 otherwise), and appends each accepted body as one line to the output file.
# Start: python3 stubs/ga4-collector/collector.py [PORT] [OUTPUT_FILE]
# then point the program at it: GA4_COLLECT_BASE=http://127.0.0.1:PORT
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
OUTPUT = sys.argv[2] if len(sys.argv) > 2 else "ga4-events.jsonl"


class Collector(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        try:
            event = json.loads(body)
            valid = (self.path.split("?")[0] == "/mp/collect" and isinstance(event, dict)
                     and event.get("client_id") and isinstance(event.get("events"), list)
                     and len(event["events"]) > 0)
        except ValueError:
            valid = False
        if valid:
            with open(OUTPUT, "a", encoding="utf-8") as out:
                out.write(json.dumps(event, ensure_ascii=False) + "\n")
        self.send_response(204 if valid else 400)
        self.end_headers()


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", PORT), Collector).serve_forever()

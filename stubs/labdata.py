"""Replacement for the lab's web server labdata.example.

python3 stubs/labdata.py PORT serves HTTP on 127.0.0.1:PORT; the program reaches it as its http_proxy.
A good report is printed as `room=<room> data=<data>` and answered `OK`."""
import re, sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit

NUMBER = r"-?\d*\.?\d+"


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        query = parse_qs(url.query)
        room, data = query.get("room", [""])[0], query.get("data", [""])[0]
        if url.path != "/raamistik/!labor.data":
            status, text = 404, "not found"
        elif room and re.fullmatch(f"h:{NUMBER} t:{NUMBER} p:{NUMBER}", data):
            print(f"room={room} data={data}", flush=True)
            status, text = 200, "OK"
        else:
            status, text = 400, "missing or malformed room or data"
        self.send_response(status)
        self.end_headers()
        self.wfile.write(text.encode())

    def log_message(self, *args):
        pass


HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()

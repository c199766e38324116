#!/usr/bin/env python3
# Stand-in for the vendor's local print renderer "ebprint" (http://127.0.0.1:12382/ebprint/ebprintdirect/), to which
# EBookingServer's PrintManagementServer.CreatePrintPDF posts the print document after PlanPrint/ebprint.xsl has made
# XSL-FO of it (POST, body = the XSL-FO document, UTF-8). Answers 200 with the PDF (application/pdf), drawn by Apache FOP
# from Debian's package "fop" (fop.xconf beside this file), or 500 with FOP's message.
# Port 12382 also hosts the eCommunication (SMS) service under /a/<dbid>/ecommunication/...: that stand-in adds its
# handler to ROUTES here.
#   python3 ebprint_standin.py [--port 12382] [--fop fop]
import argparse
import os
import subprocess
import sys
import tempfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
FOP = "fop"


def render_pdf(body):
    """XSL-FO bytes -> (status, content type, bytes)."""
    with tempfile.TemporaryDirectory(prefix="ebprint-") as tmp:
        fo, pdf = os.path.join(tmp, "print.fo"), os.path.join(tmp, "print.pdf")
        with open(fo, "wb") as f:
            f.write(body)
        run = subprocess.run([FOP, "-q", "-c", os.path.join(HERE, "fop.xconf"), "-fo", fo, "-pdf", pdf],
                             stdout=subprocess.PIPE, stderr=subprocess.STDOUT, timeout=300)
        if run.returncode != 0 or not os.path.exists(pdf):
            return 500, "text/plain; charset=utf-8", run.stdout or b"fop failed"
        with open(pdf, "rb") as f:
            return 200, "application/pdf", f.read()


# (method, path prefix) -> handler(body bytes) -> (status, content type, bytes)
ROUTES = {
    ("POST", "/ebprint/ebprintdirect"): render_pdf,
}

# the eCommunication (SMS) service of the practices (stubs/ecommunication)
sys.path.insert(0, os.path.join(HERE, "..", "ecommunication"))
import ecommunication_standin  # noqa: E402
ROUTES[("POST", "/a/")] = ecommunication_standin.handle


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.0"

    def dispatch(self, method):
        length = int(self.headers.get("Content-Length") or 0)
        body = self.rfile.read(length) if length else b""
        for (m, prefix), handler in ROUTES.items():
            if m == method and self.path.split("?")[0].startswith(prefix):
                try:
                    status, ctype, data = handler(body)
                except Exception as e:  # the server reads the error text from the response
                    status, ctype, data = 500, "text/plain; charset=utf-8", str(e).encode("utf-8")
                break
        else:
            status, ctype, data = 404, "text/plain; charset=utf-8", b"not found"
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        self.dispatch("POST")

    def do_GET(self):
        self.dispatch("GET")


def main():
    global FOP
    ap = argparse.ArgumentParser()
    ap.add_argument("--port", type=int, default=12382)
    ap.add_argument("--fop", default="fop")
    args = ap.parse_args()
    FOP = args.fop
    ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()


if __name__ == "__main__":
    main()

#!/usr/bin/env python3
# Stand-in for the Kerio calendar server (CalDAV-like) the EBooking server pushes appointments to
# (KerioSynchronizerHelper): PUT <url><user>/Calendar/<uid> with a text/calendar body stores the event,
# DELETE removes it, both under HTTP Basic auth of the account in ExternalCalendarConfig.xml.
# GET <url><user>/Calendar/<uid> returns a stored event, GET <url><user>/Calendar/ lists the uids.
# Events are kept in memory and, with --store, as <store>/<user>/<uid>.ics files.
#   python3 kerio_standin.py [--port 12388] [--username ebooking] [--password ebooking] [--store DIR]
import argparse
import base64
import os
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Handler(BaseHTTPRequestHandler):
    account = None
    store = None
    events = {}
    lock = threading.Lock()

    def reply(self, status, text=""):
        body = text.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "text/calendar; charset=utf-8" if text.startswith("BEGIN:") else "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def target(self):
        """(user, uid) of <prefix><user>/Calendar/<uid>; uid is '' for the calendar itself; None if not authorized."""
        auth = self.headers.get("Authorization", "")
        if not auth.startswith("Basic ") or base64.b64decode(auth[6:]).decode("utf-8", "replace") != self.account:
            self.reply(401, "unauthorized")
            return None
        head, sep, uid = self.path.split("?")[0].rpartition("/Calendar/")
        if not sep or "/" in uid:
            self.reply(404, "not a calendar item")
            return None
        return head.rsplit("/", 1)[-1], uid

    def do_PUT(self):
        t = self.target()
        if t is None:
            return
        user, uid = t
        data = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8")
        if not uid or "BEGIN:VCALENDAR" not in data:
            return self.reply(400, "vCalendar expected")
        with self.lock:
            created = (user, uid) not in self.events
            self.events[(user, uid)] = data
            if self.store:
                os.makedirs(os.path.join(self.store, user), exist_ok=True)
                with open(os.path.join(self.store, user, uid + ".ics"), "w", encoding="utf-8") as f:
                    f.write(data)
        self.reply(201 if created else 204)

    def do_DELETE(self):
        t = self.target()
        if t is None:
            return
        with self.lock:
            found = self.events.pop(t, None) is not None
            path = os.path.join(self.store, t[0], t[1] + ".ics") if self.store else None
            if path and os.path.exists(path):
                os.remove(path)
        self.reply(204 if found else 404)

    def do_GET(self):
        t = self.target()
        if t is None:
            return
        user, uid = t
        with self.lock:
            if not uid:
                return self.reply(200, "\n".join(sorted(u for (usr, u) in self.events if usr == user)))
            data = self.events.get((user, uid))
        self.reply(200, data) if data is not None else self.reply(404, "not found")


def main():
    ap = argparse.ArgumentParser(description=__doc__)
    ap.add_argument("--host", default="127.0.0.1")
    ap.add_argument("--port", type=int, default=12388)
    ap.add_argument("--username", default="ebooking")
    ap.add_argument("--password", default="ebooking")
    ap.add_argument("--store", default="")
    args = ap.parse_args()
    Handler.account = f"{args.username}:{args.password}"
    Handler.store = args.store
    server = ThreadingHTTPServer((args.host, args.port), Handler)
    print(f"Kerio stand-in on http://{args.host}:{args.port}/", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()

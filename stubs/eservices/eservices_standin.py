#!/usr/bin/env python3
# Stand-in for the eServices portal (patients' online booking requests) as the EBooking server reaches it through the
# "G3 SDK assist": POST <g3SdkAssistUrl><function> with a JSON body (AppSetting g3SdkAssistUrl, here
# http://127.0.0.1:12389/g3sdkassist/), answering loginInstitution, getPendingAppointmentRequests, acceptEsAppointments,
# rejectEsAppointments, createEsAppointments, adjustEsAppointment with the HTTP statuses the server reads (200/201/204;
# 511 = institution not logged in, 401 = wrong key, 404 = unknown appointment, 410 = institution terminated).
# Institutions and their keys come from the G2 stand-in's data file (institution.vxinstitutionid / institution.key) and from
# --institution ID=KEY; the key may also be given as a file <ID>.key in --key-dir. Everything is kept in memory.
# What patients and the portal's operator do is done through /portal/<vxInstitutionUid>/...:
#   GET appointments | POST requests (JSON appointment request, lower-case names as the SDK returns them; placed as pending)
#   | POST appointments/<appointmentuid> (JSON changes, e.g. {"appointmentstatus": "cancelled"}: pending again)
#   | POST terminate | POST reactivate.
#   python3 eservices_standin.py [--port 12389] [--data ../g2/practice.json] [--institution ID=KEY] [--key-dir DIR]
import argparse
import json
import os
import threading
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

SDK = "/g3sdkassist/"
PORTAL = "/portal/"
# statuses the institution still has to answer (accept / reject, or acknowledge a cancellation by accept)
PENDING = ("requested", "auto_accepted", "adjusted_requested", "orphaned", "cancelled", "adjusted_cancelled", "withdrawn")
ANSWERED = {"requested": "accepted", "auto_accepted": "accepted", "adjusted_requested": "accepted", "orphaned": "accepted",
            "cancelled": "cancelled_acknowledged", "adjusted_cancelled": "cancelled_acknowledged",
            "withdrawn": "cancelled_acknowledged"}


class SdkError(Exception):
    def __init__(self, status, message):
        super().__init__(message)
        self.status = status


def lower_keys(value):
    """The SDK takes camel-case names and returns lower-case ones."""
    if isinstance(value, dict):
        return {k.lower(): lower_keys(v) for k, v in value.items() if v is not None}
    if isinstance(value, list):
        return [lower_keys(v) for v in value]
    return value


class Portal:
    def __init__(self, keys, key_dir):
        self.lock = threading.Lock()
        self.key_dir = key_dir
        self.institutions = {}
        for vx_id, key in keys.items():
            self.institution(vx_id)["key"] = key

    def institution(self, vx_id):
        vx_id = str(vx_id or "").strip()
        if not vx_id:
            raise SdkError(400, "vxInstitutionUid missing")
        inst = self.institutions.get(vx_id.lower())
        if inst is None:
            inst = self.institutions[vx_id.lower()] = {"id": vx_id, "key": None, "terminated": False, "session": None,
                                                       "appointments": {}}
        if inst["key"] is None and self.key_dir:
            path = os.path.join(self.key_dir, vx_id + ".key")
            if os.path.exists(path):
                with open(path, encoding="utf-8") as f:
                    inst["key"] = f.read().strip()
        return inst

    def session(self, inp):
        """The logged-in institution a call is for."""
        inst = self.institution(inp.get("vxInstitutionUid"))
        if inst["terminated"]:
            raise SdkError(410, "institution terminated")
        if inst["session"] is None:
            raise SdkError(511, "institution not logged in")
        return inst

    def find(self, inst, receipt):
        receipt = lower_keys(receipt or {})
        apps = inst["appointments"]
        app = apps.get(str(receipt.get("appointmentuid") or ""))
        if app is None and receipt.get("appointmentidais"):
            app = next((a for a in apps.values() if a.get("appointmentidais") == receipt["appointmentidais"]), None)
        if app is None:
            raise SdkError(404, f"appointment {receipt.get('appointmentuid')} / {receipt.get('appointmentidais')} not found")
        return app, receipt

    # -- SDK functions ----------------------------------------------------------------------------------
    def loginInstitution(self, inp):
        inst = self.institution(inp.get("vxinstitutionuid"))
        if inst["terminated"]:
            raise SdkError(410, "institution terminated")
        if not inst["key"] or (inp.get("institutionKey") or "").strip() != inst["key"]:
            raise SdkError(401, "wrong institution key")
        inst["session"] = {"lifeserver": inp.get("lifeserver")}
        return 204, None

    def getPendingAppointmentRequests(self, inp):
        inst = self.session(inp)
        pending = [a for a in inst["appointments"].values() if a.get("pending")]
        return 200, {"appointmentrequest": [{k: v for k, v in a.items() if k != "pending"} for a in pending]} if pending else {}

    def answer(self, inp, rejected):
        inst = self.session(inp)
        found = [self.find(inst, r) for r in inp.get("appointmentReceipt") or []]
        for app, receipt in found:
            if not app.get("pending") and app["appointmentstatus"] not in ("accepted", "auto_accepted"):
                raise SdkError(409, f"appointment {app['appointmentuid']} is {app['appointmentstatus']}")
        for app, receipt in found:
            status = app["appointmentstatus"]
            if rejected:
                app["appointmentstatus"] = "cancelled_acknowledged" if status in ANSWERED and ANSWERED[status] != "accepted" else "rejected"
            else:
                app["appointmentstatus"] = ANSWERED.get(status, status)
            app["pending"] = False
            for name in ("appointmentidais", "institutionnote"):
                if receipt.get(name):
                    app[name] = receipt[name]
        return 204, None

    def acceptEsAppointments(self, inp):
        return self.answer(inp, rejected=False)

    def rejectEsAppointments(self, inp):
        return self.answer(inp, rejected=True)

    def createEsAppointments(self, inp):
        inst = self.session(inp)
        receipts = []
        for app in lower_keys(inp.get("appointment") or []):
            app["appointmentuid"] = app.get("appointmentuid") or str(uuid.uuid4())
            app["appointmentstatus"] = "accepted"
            app["createdbyinstitution"] = True
            app["skipnotification"] = bool(inp.get("skipNotification"))
            app["pending"] = False
            inst["appointments"][app["appointmentuid"]] = app
            receipts.append({"appointmentuid": app["appointmentuid"], "appointmentidais": app.get("appointmentidais", ""),
                             "calendarid": app.get("calendarid", "")})
        return 201, {"appointmentreceipt": receipts}

    def adjustEsAppointment(self, inp):
        inst = self.session(inp)
        app, _ = self.find(inst, inp.get("appointmentReceipt"))
        changes = lower_keys(inp.get("appointment") or {})
        changes.pop("appointmentuid", None)
        app.update(changes)
        app["adjusted"] = app.get("adjusted", 0) + 1
        return 204, None

    FUNCTIONS = ("loginInstitution", "getPendingAppointmentRequests", "acceptEsAppointments", "rejectEsAppointments",
                 "createEsAppointments", "adjustEsAppointment")

    def sdk(self, function, inp):
        if function not in self.FUNCTIONS:
            raise SdkError(404, f"unknown function {function}")
        with self.lock:
            return getattr(self, function)(inp)

    # -- the portal's own side (patients, operator) ---------------------------------------------------------
    def portal(self, method, vx_id, parts, body):
        with self.lock:
            inst = self.institution(vx_id)
            if method == "GET" and parts == ["appointments"]:
                return 200, list(inst["appointments"].values())
            if method == "POST" and parts == ["requests"]:
                app = lower_keys(body or {})
                app["appointmentuid"] = app.get("appointmentuid") or str(uuid.uuid4())
                app["appointmentstatus"] = app.get("appointmentstatus") or "requested"
                app["pending"] = app["appointmentstatus"] in PENDING
                inst["appointments"][app["appointmentuid"]] = app
                return 201, app
            if method == "POST" and len(parts) == 2 and parts[0] == "appointments":
                app = inst["appointments"].get(parts[1])
                if app is None:
                    return 404, {"error": "not found"}
                app.update(lower_keys(body or {}))
                app["pending"] = app["appointmentstatus"] in PENDING
                return 200, app
            if method == "POST" and parts in (["terminate"], ["reactivate"]):
                inst["terminated"] = parts == ["terminate"]
                inst["session"] = None
                return 200, {"id": inst["id"], "terminated": inst["terminated"]}
        return 404, {"error": "not found"}


class Handler(BaseHTTPRequestHandler):
    portal = None

    def reply(self, status, obj):
        body = b"" if obj is None else json.dumps(obj, ensure_ascii=False).encode("utf-8")
        self.send_response(status)
        if obj is not None:
            self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def body(self):
        raw = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8-sig")
        return json.loads(raw) if raw.strip() else {}

    def route(self, method):
        path = self.path.split("?")[0]
        try:
            if method == "POST" and path.startswith(SDK):
                status, obj = self.portal.sdk(path[len(SDK):].strip("/"), self.body())
            elif path.startswith(PORTAL):
                parts = [p for p in path[len(PORTAL):].split("/") if p]
                if not parts:
                    raise SdkError(404, "not found")
                status, obj = self.portal.portal(method, parts[0], parts[1:], self.body() if method == "POST" else None)
            else:
                raise SdkError(404, "not found")
        except SdkError as e:
            status, obj = e.status, {"status": e.status, "errorMessage": str(e), "moduleErrorCode": "standin"}
        except (ValueError, TypeError, AttributeError) as e:
            status, obj = 400, {"status": 400, "errorMessage": str(e)}
        self.reply(status, obj)

    def do_GET(self):
        self.route("GET")

    def do_POST(self):
        self.route("POST")


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    ap = argparse.ArgumentParser(description=__doc__)
    ap.add_argument("--host", default="127.0.0.1")
    ap.add_argument("--port", type=int, default=12389)
    ap.add_argument("--data", default=os.path.join(here, "..", "g2", "practice.json"))
    ap.add_argument("--institution", action="append", default=[], help="ID=KEY")
    ap.add_argument("--key-dir", default="")
    args = ap.parse_args()
    keys = {}
    if args.data and os.path.exists(args.data):
        with open(args.data, encoding="utf-8") as f:
            inst = json.load(f).get("institution") or {}
        if inst.get("vxinstitutionid"):
            keys[inst["vxinstitutionid"]] = inst.get("key")
    for item in args.institution:
        vx_id, _, key = item.partition("=")
        keys[vx_id] = key
    Handler.portal = Portal(keys, args.key_dir)
    server = ThreadingHTTPServer((args.host, args.port), Handler)
    print(f"eServices stand-in on http://{args.host}:{args.port}{SDK} (institutions {', '.join(keys)})", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()

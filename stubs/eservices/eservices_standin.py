#!/usr/bin/env python3
# Stand-in for the eServices portal (patients' online booking requests) as the EBooking server reaches it through the
# "G3 SDK assist": POST <g3SdkAssistUrl><function> with a JSON body (AppSetting g3SdkAssistUrl, here
# http://127.0.0.1:12389/g3sdkassist/), answering loginInstitution, getPendingAppointmentRequests, acceptEsAppointments,
# rejectEsAppointments, createEsAppointments, adjustEsAppointment with the HTTP statuses the server reads (200/201/204;
# 511 = institution not logged in, 401 = wrong key, 404 = unknown appointment, 410 = institution terminated).
# Institutions and their keys come from the G2 stand-in's data file (institution.vxinstitutionid / institution.key) and from
# --institution ID=KEY; the key may also be given as a file <ID>.key in --key-dir. Everything is kept in memory.
# The same portal also answers the "Life" SOAP service the other back end calls (POST /g3assist/life, MTOM or plain SOAP 1.1,
# namespace http://www.valvivex.com/assist): openSession, loginOrganization, setLanguage, getPendingAppointmentCount,
# getPendingAppointments, acceptAppointments, rejectAppointments, createAppointments, adjustAppointment, getLastError,
# closeSession (return 0 = done); over HTTPS on --life-port with a self-signed certificate made by openssl at start.
# What patients and the portal's operator do is done through /portal/<vxInstitutionUid>/...:
#   GET appointments | POST requests (JSON appointment request, lower-case names as the SDK returns them; placed as pending)
#   | POST appointments/<appointmentuid> (JSON changes, e.g. {"appointmentstatus": "cancelled"}: pending again)
#   | POST terminate | POST reactivate.
#   python3 eservices_standin.py [--port 12389] [--life-port 12390] [--data ../g2/practice.json] [--institution ID=KEY] [--key-dir DIR]
import argparse
import json
import os
import re
import ssl
import subprocess
import tempfile
import threading
import uuid
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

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

    def answer(self, inp, rejected, inst=None):
        inst = inst or self.session(inp)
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

    def createEsAppointments(self, inp, inst=None):
        inst = inst or self.session(inp)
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

    def adjustEsAppointment(self, inp, inst=None):
        inst = inst or self.session(inp)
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


LIFE_NS = "http://www.valvivex.com/assist"
SOAP_NS = "http://schemas.xmlsoap.org/soap/envelope/"
# Life appointment (camel-case fields, ISO date/time, status REQUESTED|CANCELLED|ORPHANED) <-> the portal's request
LIFE_STATUS = {"requested": "REQUESTED", "adjusted_requested": "REQUESTED", "cancelled": "CANCELLED",
               "adjusted_cancelled": "CANCELLED", "withdrawn": "CANCELLED", "orphaned": "ORPHANED"}


def iso_date(d):
    return f"{d[0:4]}-{d[4:6]}-{d[6:8]}" if d and len(d) >= 8 else d


def iso_time(t):
    return f"{t[0:2]}:{t[2:4]}" if t and len(t) >= 4 else t


def child(el, name):
    e = el.find(name)
    return None if e is None else (e.text or "")


def receipt_of(el):
    return {"appointmentuid": child(el, "appointmentUid"), "appointmentidais": child(el, "appointmentIdAis"),
            "institutionnote": child(el, "institutionNote")}


def app_from_life(el):
    app = {"appointmentuid": child(el, "appointmentUid"), "appointmentidais": child(el, "appointmentIdAis"),
           "calendarid": child(el, "calendarId"), "date": (child(el, "date") or "").replace("-", ""),
           "time": ((child(el, "from") or "").replace(":", "") + "000000")[:6], "until": ((child(el, "until") or "").replace(":", "") + "000000")[:6],
           "patientnote": child(el, "note"), "institutionnote": child(el, "institutionNote"), "physician": child(el, "physician"),
           "physicianidentifierid": child(el, "physicianExId"), "appointmenttype": child(el, "type")}
    p = el.find("patient")
    if p is not None:
        app["patient"] = {"firstname": child(p, "givenName"), "lastname": child(p, "familyName"), "vxpatientuid": child(p, "valvivexUid"),
                          "vxpatientnumber": child(p, "valvivexNumber"), "dayofbirth": (child(p, "birthDate") or "").replace("-", "")}
    return {k: v for k, v in app.items() if v is not None}


def life_appointment(app, tag):
    """A portal request as the Life element <tag> (unqualified members, XmlSerializer order)."""
    status = app.get("appointmentstatus", "requested")
    p = app.get("patient") or {}
    parts = [("appointmentIdAis", app.get("appointmentidais")), ("appointmentUid", app.get("appointmentuid")), ("calendarId", app.get("calendarid")),
             ("date", iso_date(app.get("date"))), ("from", iso_time(app.get("time"))), ("institutionNote", app.get("institutionnote")),
             ("note", app.get("patientnote"))]
    xml = "".join(f"<{k}>{escape(str(v))}</{k}>" for k, v in parts if v)
    pat = [("birthDate", iso_date(p.get("dayofbirth"))), ("familyName", p.get("lastname")), ("givenName", p.get("firstname")),
           ("title", p.get("title")), ("valvivexNumber", p.get("vxpatientnumber")), ("valvivexUid", p.get("vxpatientuid"))]
    xml += "<patient>" + "".join(f"<{k}>{escape(str(v))}</{k}>" for k, v in pat if v) + "</patient>"
    more = [("patientTime", iso_time(app.get("time"))), ("physician", app.get("physician")), ("physicianExId", app.get("physicianidentifierid"))]
    xml += "".join(f"<{k}>{escape(str(v))}</{k}>" for k, v in more if v)
    if status != "auto_accepted":   # an auto-accepted request comes without a status (see the back end's reading)
        xml += f"<status>{LIFE_STATUS.get(status, 'REQUESTED')}</status>"
    more = [("type", app.get("appointmenttype")), ("typeExId", app.get("appointmenttypeid")), ("until", iso_time(app.get("until")))]
    xml += "".join(f"<{k}>{escape(str(v))}</{k}>" for k, v in more if v)
    return f"<{tag}>{xml}</{tag}>"


class Life:
    """The Life SOAP operations over the portal's state; a session belongs to one institution after loginOrganization."""
    NOT_LOGGED_IN, WRONG_KEY, TERMINATED, NOT_FOUND = 46, 12, 410, 404

    def __init__(self, portal):
        self.portal = portal
        self.sessions = {}
        self.errors = {}

    def fail(self, sid, code, message):
        self.errors[sid] = (code, message)
        return code, ""

    def institution(self, sid):
        inst = self.sessions.get(sid)
        if inst is None:
            raise SdkError(self.NOT_LOGGED_IN, "session not logged in")
        if inst["terminated"]:
            raise SdkError(self.TERMINATED, "institution terminated")
        return inst

    def call(self, op, el):
        sid = child(el, "sessionId") or ""
        with self.portal.lock:
            try:
                return getattr(self, op)(sid, el)
            except SdkError as e:
                return self.fail(sid, e.status, str(e))

    def openSession(self, sid, el):
        sid = str(uuid.uuid4())
        self.sessions[sid] = None
        return 0, f"<sessionId>{sid}</sessionId>"

    def loginOrganization(self, sid, el):
        inst = self.portal.institution(child(el, "organizationId"))
        if inst["terminated"]:
            return self.fail(sid, self.TERMINATED, "institution terminated")
        if not inst["key"] or (child(el, "key") or "").strip() != inst["key"]:
            return self.fail(sid, self.WRONG_KEY, "wrong institution key")
        self.sessions[sid] = inst
        return 0, ""

    def setLanguage(self, sid, el):
        self.institution(sid)
        return 0, ""

    def closeSession(self, sid, el):
        self.sessions.pop(sid, None)
        return 0, ""

    def getLastError(self, sid, el):
        code, message = self.errors.get(sid, (0, ""))
        return 0, f"<errorObject><errorCode>{code}</errorCode><errorDetails>standin</errorDetails><errorMessage>{escape(message)}</errorMessage></errorObject>"

    def pending(self, sid):
        return [a for a in self.institution(sid)["appointments"].values() if a.get("pending")]

    def getPendingAppointmentCount(self, sid, el):
        return 0, f"<appointmentCount>{len(self.pending(sid))}</appointmentCount>"

    def getPendingAppointments(self, sid, el):
        return 0, "".join(life_appointment(a, "appointments") for a in self.pending(sid))

    def answer(self, sid, el, rejected):
        inst = self.institution(sid)
        self.portal.answer({"appointmentReceipt": [receipt_of(r) for r in el.findall("appointmentReceipts")]}, rejected, inst)
        return 0, ""

    def acceptAppointments(self, sid, el):
        return self.answer(sid, el, rejected=False)

    def rejectAppointments(self, sid, el):
        return self.answer(sid, el, rejected=True)

    def createAppointments(self, sid, el):
        inst = self.institution(sid)
        _, out = self.portal.createEsAppointments({"skipNotification": child(el, "skipNotification") == "true",
                                                   "appointment": [app_from_life(a) for a in el.findall("appointments")]}, inst)
        return 0, "".join(f"<appointmentReceipts><appointmentIdAis>{escape(r['appointmentidais'])}</appointmentIdAis><appointmentUid>{r['appointmentuid']}"
                          f"</appointmentUid><calendarId>{escape(r['calendarid'])}</calendarId></appointmentReceipts>" for r in out["appointmentreceipt"])

    def adjustAppointment(self, sid, el):
        inst = self.institution(sid)
        self.portal.adjustEsAppointment({"appointmentReceipt": receipt_of(el.find("originalAppointmentReceipt")),
                                         "appointment": app_from_life(el.find("adjustedAppointment"))}, inst)
        return 0, ""

    OPERATIONS = ("openSession", "loginOrganization", "setLanguage", "closeSession", "getLastError", "getPendingAppointmentCount",
                  "getPendingAppointments", "acceptAppointments", "rejectAppointments", "createAppointments", "adjustAppointment")


class LifeHandler(BaseHTTPRequestHandler):
    life = None

    def do_POST(self):
        raw = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8", "replace")
        m = re.search(r"<(\w+:)?Envelope\b.*</(\w+:)?Envelope>", raw, re.S)   # the SOAP part of an MTOM package, or the whole body
        op_el = None
        if m and self.path.split("?")[0] == "/g3assist/life":
            op_el = next(iter(ET.fromstring(m.group(0)).find(f"{{{SOAP_NS}}}Body")), None)
        op = None if op_el is None else op_el.tag.split("}")[-1]
        if op in Life.OPERATIONS:
            code, xml = self.life.call(op, op_el)
            status, body = 200, f'<a:{op}Response xmlns:a="{LIFE_NS}"><return>{code}</return>{xml}</a:{op}Response>'
        else:
            status, body = 500, f"<s:Fault><faultcode>s:Client</faultcode><faultstring>unknown operation {op}</faultstring></s:Fault>"
        envelope = f'<s:Envelope xmlns:s="{SOAP_NS}"><s:Body>{body}</s:Body></s:Envelope>'
        if "multipart/related" in (self.headers.get("Content-Type") or ""):   # answer MTOM with MTOM
            boundary, start = "uuid:" + str(uuid.uuid4()) + "+id=1", "<http://tempuri.org/0>"
            payload = (f"--{boundary}\r\nContent-ID: {start}\r\nContent-Transfer-Encoding: 8bit\r\n"
                       f'Content-Type: application/xop+xml;charset=utf-8;type="text/xml"\r\n\r\n{envelope}\r\n--{boundary}--\r\n').encode("utf-8")
            ctype = f'multipart/related; type="application/xop+xml"; start="{start}"; boundary="{boundary}"; start-info="text/xml"'
        else:
            payload, ctype = envelope.encode("utf-8"), "text/xml; charset=utf-8"
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(payload)))
        self.end_headers()
        self.wfile.write(payload)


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


def serve_tls(server, host):
    """Serves the server over HTTPS with a self-signed certificate for host, made by openssl now and not kept on disk."""
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    with tempfile.TemporaryDirectory() as tmp:
        cert, key = os.path.join(tmp, "cert.pem"), os.path.join(tmp, "key.pem")
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-keyout", key, "-out", cert, "-days", "30",
                        "-subj", f"/CN={host}"], check=True, capture_output=True)
        ctx.load_cert_chain(cert, key)
    server.socket = ctx.wrap_socket(server.socket, server_side=True)


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    ap = argparse.ArgumentParser(description=__doc__)
    ap.add_argument("--host", default="127.0.0.1")
    ap.add_argument("--port", type=int, default=12389)
    ap.add_argument("--life-port", type=int, default=12390)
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
    LifeHandler.life = Life(Handler.portal)
    life = ThreadingHTTPServer((args.host, args.life_port), LifeHandler)
    serve_tls(life, args.host)
    threading.Thread(target=life.serve_forever, daemon=True).start()
    server = ThreadingHTTPServer((args.host, args.port), Handler)
    print(f"eServices stand-in on http://{args.host}:{args.port}{SDK} and https://{args.host}:{args.life_port}/g3assist/life"
          f" (institutions {', '.join(keys)})", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()

#!/usr/bin/env python3
# Stand-in for ClickDoc, the outside online-agenda portal (its synchronization REST API), reached by the EBooking server through
# the local front https://localhost:12343/ebooking/clickdoc/{staging|agenda} (AppSetting clickdocproxy=1). Serves the paths
# ClickDocTokenController/ClickDocWebCom call under <front>/api/v1/synchronization/: login, global/get-current-row-version,
# global/get-correlators, appointments/{get-appointments, get-confirmation, push-appointments, delete-appointments,
# <id>/pending-status (GET/POST), list-by-agenda}, labels/{push-labels, delete-labels}, persons/{push-persons (multipart),
# delete-persons}; keeps what it is sent per environment and client_id (in memory, and in --state if given).
# GET /ebooking/clickdoc/ipify answers the caller's address as text (stand-in of the public-IP look-up); it and the rest are
# also served over plain HTTP on --http-port (HttpClient under Mono does not take the server's certificate callback).
# What a practice does on the portal itself is done through /standin/<env>/<client_id>/...:
#   GET state | POST agendas (JSON list of local agenda ids) | POST appointments (JSON, booked on the portal, pending approval)
#   | POST appointments/<remote id> (JSON changes, e.g. {"deleted": true} or {"approval": 4}).
# HTTPS with a self-signed certificate made by openssl at each start (not kept on disk) unless --cert/--key are given.
#   python3 clickdoc_standin.py [--port 12343] [--http-port 12344] [--cert c.pem --key k.pem] [--state clickdoc-state.json]
import argparse
import datetime
import json
import os
import re
import secrets
import shutil
import ssl
import subprocess
import tempfile
import threading
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, urlsplit

FRONT = re.compile(r"^/ebooking/clickdoc/(staging|agenda)(/.*)$")
API = "/api/v1/synchronization/"
APP_FIELDS = ["type", "remote_agenda_id", "local_agenda_id", "remote_appointment_id", "local_appointment_id", "remote_resource_id",
              "local_resource_id", "remote_person_id", "local_person_id", "start_time", "end_time", "first_name", "last_name", "birthday",
              "note", "phone", "email", "subject", "label_background_color", "label_text_color", "local_label_id", "remote_label_id",
              "cancelled_at"]
PENDING, APPROVED, REJECTED, CANCELLED = 1, 2, 3, 4


def indexed(params, name):
    """Form fields name[i][field] (or name[i]) as a list of dicts (or values) in index order."""
    rows = {}
    for key, value in params:
        m = re.match(re.escape(name) + r"\[(\d+)\](?:\[(\w+)\])?$", key)
        if m:
            if m.group(2) is None:
                rows[int(m.group(1))] = value
            else:
                rows.setdefault(int(m.group(1)), {})[m.group(2)] = value
    return [rows[i] for i in sorted(rows)]


def multipart(body, content_type):
    """Fields of a multipart/form-data body (the last boundary may lack its closing dashes)."""
    m = re.search(r"boundary=([^;\s]+)", content_type or "")
    if not m:
        return []
    fields = []
    for part in body.split(b"--" + m.group(1).encode()):
        head, sep, value = part.partition(b"\r\n\r\n")
        name = re.search(rb'name="([^"]*)"', head)
        if sep and name:
            if value.endswith(b"\r\n"):
                value = value[:-2]
            fields.append((name.group(1).decode("utf-8"), value.decode("utf-8")))
    return fields


class Store:
    """What ClickDoc holds for one practice (client_id) in one environment."""

    def __init__(self, data=None):
        data = data or {}
        self.agendas = data.get("agendas", [])
        self.appointments = data.get("appointments", {})   # remote id -> record
        self.persons = data.get("persons", {})             # local person id -> record
        self.labels = data.get("labels", {})               # local label id -> record
        self.row_version = data.get("row_version", 0)
        self.next_id = data.get("next_id", 1)
        self.requests = data.get("requests", [])

    def new_id(self, prefix):
        self.next_id += 1
        return f"{prefix}{self.next_id - 1}"

    def bump(self, app):
        self.row_version += 1
        app["row_version"] = self.row_version
        app["updated_at"] = datetime.datetime.now().strftime("%Y-%m-%d %H:%M:%S")

    def by_local(self, local_id):
        return next((a for a in self.appointments.values() if local_id and a.get("local_appointment_id") == local_id), None)

    # -- synchronization API ---------------------------------------------------------------------------
    def push_appointments(self, params):
        result = []
        for row in indexed(params, "appointments"):
            local_id = row.get("local_appointment_id", "")
            app = self.appointments.get(row.get("remote_appointment_id") or "") or self.by_local(local_id)
            if row.get("local_agenda_id") not in self.agendas:
                result.append({"local_appointment_id": local_id, "remote_appointment_id": app["remote_appointment_id"] if app else "",
                               "sync_state": False, "message": "Agenda not found"})
                continue
            if app is None:
                app = {"remote_appointment_id": self.new_id("A"), "approval": APPROVED, "row_version": 0, "origin": "push"}
                self.appointments[app["remote_appointment_id"]] = app
            for f in APP_FIELDS:
                if f in row and f != "remote_appointment_id":
                    app[f] = row[f]
            app["remote_agenda_id"] = "agenda-" + row["local_agenda_id"]
            app["deleted"] = row.get("deleted") == "1"
            person = self.persons.get(app.get("local_person_id") or "")
            app["remote_person_id"] = person["remote_person_id"] if person else ""
            label = self.labels.get(app.get("local_label_id") or "")
            app["remote_label_id"] = label["remote_label_id"] if label else ""
            app["pushed_at"] = datetime.datetime.now().isoformat()
            result.append({"local_appointment_id": local_id, "remote_appointment_id": app["remote_appointment_id"],
                           "sync_state": True, "message": ""})
        return 200, {"success": True, "data": result}

    def delete_appointments(self, params):
        result = []
        for local_id in indexed(params, "local_appointment_id"):
            app = self.by_local(local_id)
            if app is None:
                result.append({"local_appointment_id": local_id, "remote_appointment_id": "", "deleted_state": False,
                               "message": "Appointment not found"})
            else:
                app["deleted"] = True
                result.append({"local_appointment_id": local_id, "remote_appointment_id": app["remote_appointment_id"],
                               "deleted_state": True, "message": ""})
        if result and not any(r["deleted_state"] for r in result):
            return 404, {"success": False, "message": "Appointment not found", "data": result}
        return 200, {"success": True, "data": result}

    def confirm_appointments(self, params):
        result = []
        for row in indexed(params, "appointments"):
            app = self.appointments.get(row.get("remote_id", ""))
            if app is not None:
                app["local_appointment_id"] = row.get("local_id", "")
                app["confirmation"] = row.get("extra_info", "")
                result.append({"local_appointment_id": app["local_appointment_id"], "remote_appointment_id": app["remote_appointment_id"]})
        return 200, {"success": True, "data": result}

    @staticmethod
    def sync_view(app):
        view = {f: app.get(f, "") for f in APP_FIELDS}
        view.update({"date": (app.get("start_time") or "")[:10], "deleted": bool(app.get("deleted")), "row_version": app["row_version"],
                     "approval": app.get("approval", APPROVED), "raw_origin_data": app.get("raw_origin_data", {})})
        return view

    def get_appointments(self, query):
        prev = int(query.get("app_previous_row_version") or 0)
        cur = int(query.get("app_current_row_version") or self.row_version)
        per_page = int(query.get("number_of_items_per_page") or 50)
        apps = sorted((a for a in self.appointments.values() if prev < a["row_version"] <= cur), key=lambda a: a["row_version"])
        return 200, {"success": True, "data": [self.sync_view(a) for a in apps[:per_page]]}

    def list_by_agenda(self, query):
        agenda, start, end = query.get("agenda_local_id"), query.get("start_time", ""), query.get("end_time")
        data = []
        for a in self.appointments.values():
            begin = (a.get("start_time") or "").replace("T", " ")
            if a.get("local_agenda_id") != agenda or begin < start or (end and begin > end):
                continue
            raw = a.get("raw_origin_data", {})
            data.append({"id": a["remote_appointment_id"], "agenda_id": a.get("remote_agenda_id", ""),
                         "patient_id": a.get("remote_person_id", ""), "local_appointment_id": a.get("local_appointment_id", ""),
                         "label_id": a.get("remote_label_id", ""), "start_time": begin, "end_time": (a.get("end_time") or "").replace("T", " "),
                         "name": a.get("first_name", ""), "surname": a.get("last_name", ""), "birthday": a.get("birthday", ""),
                         "note": a.get("note", ""), "subject": a.get("subject", ""),
                         "deleted_at": a.get("updated_at", "") if a.get("deleted") else "", "updated_at": a.get("updated_at", ""),
                         "label_background_color": a.get("label_background_color", ""), "label_text_color": a.get("label_text_color", ""),
                         "row_version": a["row_version"], "approval": a.get("approval", APPROVED),
                         "appointment_create_type": "patient" if str(a.get("type")) == "1" else "general",
                         "gsm": raw.get("gsm", ""), "phone": raw.get("phone", a.get("phone", "")), "email": raw.get("email", a.get("email", "")),
                         "nationality_insurance_number": raw.get("nationality_insurance_number", ""),
                         "reason_for_contact": raw.get("reason_for_contact", ""), "send_reminder_sms": raw.get("send_reminder_sms", "0"),
                         "first_visit": raw.get("first_visit", "0")})
        return 200, {"success": True, "data": data}

    def pending_status(self, remote_id, params=None):
        app = self.appointments.get(remote_id)
        if app is None:
            return 404, {"success": False, "message": "Appointment not found"}
        if params is None:
            return 200, {"success": True, "data": str(app.get("approval", APPROVED))}
        app["approval"] = int(dict(params).get("approval", app.get("approval", APPROVED)))
        app["approval_reason"] = dict(params).get("reason", "")
        return 200, {"success": True, "message": ""}

    def push_labels(self, params):
        data = []
        for row in indexed(params, "labels"):
            label = self.labels.setdefault(row["local_label_id"], {"remote_label_id": self.new_id("L")})
            label.update({k: v for k, v in row.items() if k != "remote_label_id"})
            label["deleted"] = row.get("deleted") == "1"
            data.append({"local_label_id": row["local_label_id"], "remote_label_id": label["remote_label_id"]})
        return 200, {"success": True, "data": data}

    def delete_labels(self, params):
        data = []
        for local_id in indexed(params, "local_label_id"):
            label = self.labels.get(local_id)
            if label is not None:
                label["deleted"] = True
            data.append({"local_label_id": local_id, "remote_label_id": label["remote_label_id"] if label else ""})
        return 200, {"success": True, "data": data}

    def push_persons(self, params):
        data = []
        for row in indexed(params, "persons"):
            person = self.persons.setdefault(row["local_person_id"], {"remote_person_id": self.new_id("P")})
            person.update({k: v for k, v in row.items() if k != "remote_person_id"})
            data.append({"local_person_id": row["local_person_id"], "remote_person_id": person["remote_person_id"]})
        return 200, {"success": True, "data": data}

    def delete_persons(self, params):
        data = []
        for local_id in indexed(params, "local_person_id"):
            person = self.persons.get(local_id)
            if person is not None:
                person["deleted"] = "1"
            data.append({"local_person_id": local_id, "remote_person_id": person["remote_person_id"] if person else ""})
        return 200, {"success": True, "data": data}

    # -- the portal's own side (a patient books, the practice changes an appointment) ---------------------------------
    def book(self, fields):
        if fields.get("local_agenda_id") not in self.agendas:
            return 400, {"success": False, "message": "Agenda not found"}
        app = {f: "" for f in APP_FIELDS}
        app.update({"type": "1", "approval": PENDING, "raw_origin_data": {}, "origin": "portal", "row_version": 0})
        app.update(fields)
        app["remote_appointment_id"] = self.new_id("A")
        app["remote_agenda_id"] = "agenda-" + app["local_agenda_id"]
        person = self.persons.get(app.get("local_person_id") or "")
        app["remote_person_id"] = person["remote_person_id"] if person else ""
        self.appointments[app["remote_appointment_id"]] = app
        self.bump(app)
        return 200, app

    def change(self, remote_id, fields):
        app = self.appointments.get(remote_id)
        if app is None:
            return 404, {"success": False, "message": "Appointment not found"}
        app.update(fields)
        self.bump(app)
        return 200, app

    def to_json(self):
        return {"agendas": self.agendas, "appointments": self.appointments, "persons": self.persons, "labels": self.labels,
                "row_version": self.row_version, "next_id": self.next_id, "requests": self.requests}


class ClickDoc:
    def __init__(self, state_path):
        self.state_path = state_path
        self.lock = threading.Lock()
        self.tokens = {}   # token -> (env, client_id, expires)
        self.stores = {}
        if state_path and os.path.exists(state_path):
            with open(state_path, encoding="utf-8") as f:
                self.stores = {k: Store(v) for k, v in json.load(f).items()}

    def store(self, env, client_id):
        return self.stores.setdefault(f"{env}/{client_id}", Store())

    def save(self):
        if self.state_path:
            with open(self.state_path, "w", encoding="utf-8") as f:
                json.dump({k: s.to_json() for k, s in self.stores.items()}, f, ensure_ascii=False, indent=1)

    def login(self, env, body):
        req = json.loads(body or b"{}")
        if not req.get("client_id") or not req.get("client_secret"):
            return 401, {"success": False, "message": "Invalid client credentials"}
        token = secrets.token_hex(24)
        expires = int(time.time()) + 3600
        self.tokens[token] = (env, req["client_id"], expires)
        return 200, {"success": True, "data": {"token": token, "expires": expires}}

    def api(self, env, method, path, headers, body):
        if path == "login":
            return self.login(env, body)
        auth = headers.get("Authorization", "")
        session = self.tokens.get(auth[7:] if auth.startswith("Bearer ") else "")
        if session is None or session[0] != env or session[2] < time.time():
            return 401, {"success": False, "message": "Unauthenticated"}
        store = self.store(env, session[1])
        ctype = headers.get("Content-Type", "")
        if ctype.startswith("multipart/form-data"):
            params = multipart(body, ctype)
        elif ctype.startswith("application/json"):
            params = list(json.loads(body or b"{}").items())
        else:
            params = parse_qsl(body.decode("utf-8"), keep_blank_values=True)
        store.requests.append({"method": method, "path": path, "params": params, "time": datetime.datetime.now().isoformat()})
        pending = re.match(r"appointments/([^/]+)/pending-status$", path)
        if pending:
            return store.pending_status(pending.group(1), params if method == "POST" else None)
        routes = {
            "global/get-current-row-version": lambda: (200, {"success": True, "data": {
                "appointment_current_row_version": store.row_version, "person_current_row_version": len(store.persons),
                "label_current_row_version": len(store.labels)}}),
            "global/get-correlators": lambda: (200, {"success": True, "data": {
                "agenda_dent_admin_code": store.agendas, "resource_dent_admin_code": ["eBooking"]}}),
            "appointments/get-appointments": lambda: store.get_appointments(dict(params)),
            "appointments/get-confirmation": lambda: store.confirm_appointments(params),
            "appointments/push-appointments": lambda: store.push_appointments(params),
            "appointments/delete-appointments": lambda: store.delete_appointments(params),
            "appointments/list-by-agenda": lambda: store.list_by_agenda(dict(params)),
            "labels/push-labels": lambda: store.push_labels(params),
            "labels/delete-labels": lambda: store.delete_labels(params),
            "persons/push-persons": lambda: store.push_persons(params),
            "persons/delete-persons": lambda: store.delete_persons(params),
        }
        if path not in routes:
            return 404, {"success": False, "message": "Not found"}
        return routes[path]()

    def portal(self, env, client_id, method, rest, body):
        store = self.store(env, client_id)
        if method == "GET" and rest == "state":
            return 200, store.to_json()
        fields = json.loads(body or b"null")
        if method == "POST" and rest == "agendas":
            store.agendas = [str(a) for a in fields]
            return 200, {"success": True, "data": store.agendas}
        if method == "POST" and rest == "appointments":
            return store.book(fields)
        m = re.match(r"appointments/([^/]+)$", rest)
        if method == "POST" and m:
            return store.change(m.group(1), fields)
        return 404, {"success": False, "message": "Not found"}


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def handle_any(self, method):
        url = urlsplit(self.path)
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if method == "GET" and url.query:
            body = url.query.encode()
        cd = self.server.clickdoc
        front = FRONT.match(url.path)
        portal = re.match(r"^/standin/(staging|agenda)/([^/]+)/(.+)$", url.path)
        if url.path == "/ebooking/clickdoc/ipify":
            return self.answer(200, self.client_address[0], "text/plain")
        with cd.lock:
            if front and front.group(2).startswith(API):
                headers = dict(self.headers)
                if method == "GET":
                    headers["Content-Type"] = "application/x-www-form-urlencoded"
                status, answer = cd.api(front.group(1), method, front.group(2)[len(API):], headers, body)
            elif portal:
                status, answer = cd.portal(portal.group(1), portal.group(2), method, portal.group(3), body)
            else:
                status, answer = 404, {"success": False, "message": "Not found"}
            cd.save()
        self.answer(status, json.dumps(answer, ensure_ascii=False), "application/json; charset=utf-8")

    def answer(self, status, text, ctype):
        data = text.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        self.handle_any("GET")

    def do_POST(self):
        self.handle_any("POST")

    def log_message(self, fmt, *args):
        pass


def self_signed():
    folder = tempfile.mkdtemp(prefix="clickdoc-standin-")
    cert, key = os.path.join(folder, "cert.pem"), os.path.join(folder, "key.pem")
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "30", "-subj", "/CN=localhost",
                    "-keyout", key, "-out", cert], check=True, capture_output=True)
    return cert, key


def main():
    ap = argparse.ArgumentParser(description="ClickDoc stand-in")
    ap.add_argument("--host", default="127.0.0.1")
    ap.add_argument("--port", type=int, default=12343)
    ap.add_argument("--http-port", type=int, default=12344)
    ap.add_argument("--cert")
    ap.add_argument("--key")
    ap.add_argument("--state")
    args = ap.parse_args()
    cert, key = (args.cert, args.key) if args.cert else self_signed()
    server = ThreadingHTTPServer((args.host, args.port), Handler)
    server.clickdoc = ClickDoc(args.state)
    plain = ThreadingHTTPServer((args.host, args.http_port), Handler)
    plain.clickdoc = server.clickdoc
    threading.Thread(target=plain.serve_forever, daemon=True).start()
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(cert, key)
    if not args.cert:
        shutil.rmtree(os.path.dirname(cert))   # the context keeps them; nothing is left on disk
    server.socket = ctx.wrap_socket(server.socket, server_side=True)
    print(f"ClickDoc stand-in on https://{args.host}:{args.port}/ebooking/clickdoc/ and http://{args.host}:{args.http_port}/", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()

#!/usr/bin/env python3
# Stand-in for the vendor's EvroVio server core Auth service (SOAP, http://cz.valvivex.com/IAuth) that the booking client's
# warm-up calls (WarmupBackgroundJob): GetCert, AisGetInfoByUrl, AisSubscribe, AisStart, AisInitModule.
# Practice databases are kept in a registry file (JSON: dbid, AIS type and URL, manifest); on first start it is seeded with the
# practice of the G2 stand-in (../g2/practice.json). The licence call AisStart ALWAYS REFUSES (SOAP fault): this stand-in has
# no licences to grant, so a client warm-up never gets past it. Served over HTTPS (as the client calls it) with a self-signed
# certificate made by openssl at each start.
#   python3 auth_standin.py [--port 12386] [--registry auth-databases.json] [--server-port 12395] [--server-version 1.1.1430.0]
import argparse
import json
import os
import sys
import threading
import uuid
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

sys.path.insert(0, os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "eservices"))
import eservices_standin  # noqa: E402  (its serve_tls: HTTPS with a certificate made at start)

NS = "http://cz.valvivex.com/"
SOAP = "http://schemas.xmlsoap.org/soap/envelope/"
EBOOKING_PRODUCT = "{CF314AF7-682B-4C77-B164-6FB0080D2726}"


def norm_dbid(value):
    return str(uuid.UUID(str(value)))


class Registry:
    def __init__(self, path, seed, server_version, cert):
        self.path = path
        self.server_version = server_version
        self.cert = cert
        self.lock = threading.Lock()
        if path and os.path.exists(path):
            with open(path, encoding="utf-8") as f:
                self.databases = json.load(f)
        else:
            self.databases = []
            if seed and os.path.exists(seed):
                with open(seed, encoding="utf-8") as f:
                    d = json.load(f)
                self.databases.append({"dbid": norm_dbid(d["dbid"]), "aistype": d["aistype"], "aisurl": d["aisurl"], "modules": {}})
            self.save()

    def save(self):
        if not self.path:
            return
        with open(self.path, "w", encoding="utf-8") as f:
            json.dump(self.databases, f, ensure_ascii=False, indent=1)

    def find_by_url(self, ais_type, ais_url):
        return next((d for d in self.databases
                     if d["aistype"].lower() == (ais_type or "").lower() and d["aisurl"].lower() == (ais_url or "").strip().lower()), None)

    def find_by_id(self, dbid):
        dbid = norm_dbid(dbid)
        return next((d for d in self.databases if d["dbid"] == dbid), None)

    def subscribe(self, ais_type, ais_url, certificate):
        with self.lock:
            db = self.find_by_url(ais_type, ais_url)
            if db is None:
                db = {"dbid": str(uuid.uuid4()), "aistype": ais_type, "aisurl": (ais_url or "").strip(), "modules": {}}
                self.databases.append(db)
                self.save()
            return db

    def init_module(self, dbid, module, version):
        with self.lock:
            db = self.find_by_id(dbid)
            if db is None:
                raise LookupError(f"Databáze {dbid} neexistuje")
            db["modules"][module] = version
            self.save()
            return db

    def manifest(self, db):
        """<aisDb> manifest of a practice database: its AIS, the deployed booking server (productCode, pv) and the modules."""
        root = ET.Element("aisDb", {"dbid": db["dbid"]})
        ET.SubElement(root, "aisType").text = db["aistype"]
        ET.SubElement(root, "aisUrl").text = db["aisurl"]
        product = ET.SubElement(ET.SubElement(root, "deploy"), "product", {"productCode": EBOOKING_PRODUCT})
        ET.SubElement(product, "s", {"hn": "", "pv": self.server_version})
        ET.SubElement(ET.SubElement(root, "schemas"), "schema", {"name": "ebooking"})
        modules = ET.SubElement(root, "modules")
        for name, version in sorted(db["modules"].items()):
            ET.SubElement(modules, "module", {"name": name, "version": str(version)})
        return root


class Fault(Exception):
    pass


class Handler(BaseHTTPRequestHandler):
    registry = None
    server_name = "127.0.0.1"
    server_port = 12395

    def send_xml(self, status, envelope):
        body = ET.tostring(envelope, encoding="utf-8", xml_declaration=True)
        self.send_response(status)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def respond(self, operation, values):
        env = ET.Element(f"{{{SOAP}}}Envelope")
        resp = ET.SubElement(ET.SubElement(env, f"{{{SOAP}}}Body"), f"{{{NS}}}{operation}Response")
        for name, value in values:
            el = ET.SubElement(resp, f"{{{NS}}}{name}")
            if isinstance(value, ET.Element):
                el.append(value)
            elif isinstance(value, bool):
                el.text = "true" if value else "false"
            elif value is not None:
                el.text = str(value)
        self.send_xml(200, env)

    def fault(self, code, message):
        env = ET.Element(f"{{{SOAP}}}Envelope")
        fault = ET.SubElement(ET.SubElement(env, f"{{{SOAP}}}Body"), f"{{{SOAP}}}Fault")
        ET.SubElement(fault, "faultcode").text = f"s:{code}"
        ET.SubElement(fault, "faultstring").text = message
        self.send_xml(500, env)

    def do_POST(self):
        if self.path.split("?")[0].rstrip("/").lower() != "/servercore/auth":
            self.send_response(404)
            self.end_headers()
            return
        try:
            envelope = ET.fromstring(self.rfile.read(int(self.headers.get("Content-Length") or 0)))
            call = next(iter(envelope.find(f"{{{SOAP}}}Body")))
        except (ET.ParseError, StopIteration, TypeError):
            return self.fault("Client", "Neplatná zpráva SOAP")
        operation = call.tag.split("}")[-1]
        args = {child.tag.split("}")[-1]: child for child in call}
        text = lambda name: (args[name].text or "") if name in args else ""
        try:
            getattr(self, "op_" + operation)(text, args)
        except AttributeError:
            self.fault("Client", f"Operace {operation} není podporována")
        except (LookupError, ValueError) as e:
            self.fault("Client", str(e))
        except Fault as e:
            self.fault("Client", str(e))

    def op_GetCert(self, text, args):
        self.respond("GetCert", [("GetCertResult", self.registry.cert), ("ServerPort", self.server_port)])

    def op_AisGetInfoByUrl(self, text, args):
        db = self.registry.find_by_url(text("AisType"), text("AisUrl"))
        if db is None:
            return self.respond("AisGetInfoByUrl", [("AisGetInfoByUrlResult", False), ("AisManifest", None),
                                                    ("ServerName", None), ("ServerPort", None), ("AisDbId", str(uuid.UUID(int=0)))])
        self.respond("AisGetInfoByUrl", [("AisGetInfoByUrlResult", True), ("AisManifest", self.registry.manifest(db)),
                                         ("ServerName", self.server_name), ("ServerPort", self.server_port), ("AisDbId", db["dbid"])])

    def op_AisSubscribe(self, text, args):
        if not text("AisType") or not text("AisUrl"):
            raise ValueError("AisType a AisUrl jsou povinné")
        db = self.registry.subscribe(text("AisType"), text("AisUrl"), text("Certificate"))
        self.respond("AisSubscribe", [("AisSubscribeResult", db["dbid"]), ("AisManifest", self.registry.manifest(db))])

    def op_AisStart(self, text, args):
        db = self.registry.find_by_id(text("dbId"))
        products = [p.text for p in args["productCode"]] if "productCode" in args else []
        print(f"AisStart refused: db {text('dbId')} ({'known' if db else 'unknown'}), serial {'given' if text('serial') else 'none'}, products {products}", flush=True)
        raise Fault("Licence odmítnuta: server nemá licenci pro spuštění databáze.")

    def op_AisInitModule(self, text, args):
        db = self.registry.init_module(text("DbId"), text("ModuleName"), int(text("ModuleVersion") or "0"))
        self.respond("AisInitModule", [("AisManifest", self.registry.manifest(db))])

    def log_message(self, fmt, *args):
        print("auth: " + fmt % args, flush=True)


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    ap = argparse.ArgumentParser(description="Stand-in for the EvroVio server core Auth service")
    ap.add_argument("--host", default="127.0.0.1")
    ap.add_argument("--port", type=int, default=12386)
    ap.add_argument("--registry", default="", help="JSON file keeping the databases (default: in memory only)")
    ap.add_argument("--seed", default=os.path.join(here, "..", "g2", "practice.json"))
    ap.add_argument("--server-name", default="127.0.0.1")
    ap.add_argument("--server-port", type=int, default=12395)
    ap.add_argument("--server-version", default="1.1.1430.0")
    ap.add_argument("--cert", default="", help="file with the server certificate GetCert hands out")
    args = ap.parse_args()
    cert = ""
    if args.cert:
        with open(args.cert, encoding="ascii") as f:
            cert = "".join(line.strip() for line in f if not line.startswith("-----"))
    ET.register_namespace("s", SOAP)
    ET.register_namespace("t", NS)
    Handler.registry = Registry(args.registry, args.seed, args.server_version, cert)
    Handler.server_name = args.server_name
    Handler.server_port = args.server_port
    server = ThreadingHTTPServer((args.host, args.port), Handler)
    eservices_standin.serve_tls(server, args.host)
    print(f"Auth stand-in on https://{args.host}:{args.port}/servercore/Auth ({len(Handler.registry.databases)} databases)", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()

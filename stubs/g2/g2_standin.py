#!/usr/bin/env python3
# Stand-in for the practice system G2 (PC DOKTOR) behind servercore's G2 proxy: serves
# POST /servercore/G2/G2Invoke ({dbid, aistype, aisurl, func, input} -> JSON of the G2 function) and
# GET /servercore/G2/GetAisList ({"aisinfos": [...]}) as G2PcdrCacheOverEvrovioImpl calls them, answering the
# G2 functions the EBooking server uses from a data file of users and patients (practice.json beside this file).
# Logged changes and events (LogAppCh, LogEvent) are kept in memory (GET /servercore/G2/Journal) and appended to a journal file.
#   python3 g2_standin.py [--port 12385] [--data practice.json] [--journal g2-journal.jsonl]
import argparse
import json
import os
import threading
import unicodedata
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


def fold(text):
    """Lower case without diacritics, as G2 compares names."""
    text = unicodedata.normalize("NFKD", str(text or ""))
    return "".join(c for c in text if not unicodedata.combining(c)).lower().strip()


def norm_rc(rc):
    return str(rc or "").replace("/", "").replace(" ", "")


def numbered(values):
    """G2 returns lists as an object with keys 1..n."""
    return {str(i + 1): v for i, v in enumerate(values)}


class Practice:
    def __init__(self, data, journal_path):
        self.data = data
        self.dbid = data["dbid"].replace("-", "").lower()
        self.journal_path = journal_path
        self.journal = []
        self.lock = threading.Lock()

    # -- look-ups -------------------------------------------------------------------------------------
    def users(self):
        return self.data.get("users", [])

    def patients(self):
        return self.data.get("patients", [])

    def patient(self, pac_id):
        pac_id = str(pac_id or "").strip()
        return next((p for p in self.patients() if p["id"] == pac_id), None)

    @staticmethod
    def full_name(p):
        return f'{p["lastname"]} {p["firstname"]}'

    def sorted_patients(self):
        return sorted(self.patients(), key=lambda p: (fold(self.full_name(p)), norm_rc(p["rc"]), p["id"]))

    def find_patient(self, pat):
        """Matches a patient described by an eServices request: by uid, patient id, birth number, or name and birth date."""
        if not isinstance(pat, dict):
            return None
        uid = str(pat.get("vxpatientuid") or "").strip()
        if uid:
            hit = next((p for p in self.patients() if p.get("vxpatientuid") == uid), None)
            if hit:
                return hit
        if pat.get("patientaisid"):
            hit = self.patient(pat["patientaisid"])
            if hit:
                return hit
        rc = norm_rc(pat.get("insurantid") or pat.get("rc"))
        if rc:
            hit = next((p for p in self.patients() if norm_rc(p["rc"]) == rc), None)
            if hit:
                return hit
        last, first, born = fold(pat.get("lastname")), fold(pat.get("firstname")), str(pat.get("dayofbirth") or "")
        if last and born:
            hits = [p for p in self.patients()
                    if fold(p["lastname"]) == last and p["dayofbirth"] == born and (not first or fold(p["firstname"]) == first)]
            if len(hits) == 1:
                return hits[0]
        return None

    def user_entry(self, u):
        return "|".join([str(u["id"]), u["name"], u["shortname"], u["abbrev"], u.get("role", ""), u.get("icp", ""),
                         u.get("specialty", ""), "1" if u.get("disabled") else "0"])

    def paci(self, p):
        return {
            "firstname": p["firstname"], "lastname": p["lastname"], "fullname": self.full_name(p),
            "title": p.get("title", ""), "insurantid": p["rc"], "dayofbirth": p.get("dayofbirth", ""),
            "mobilenumber": p.get("mobile", ""), "phonenumber": p.get("phone", ""), "emailaddress": p.get("email", ""),
            "zp": p.get("zp", ""), "externalsystem": p.get("externalsystem", ""), "excluded": "1" if p.get("excluded") else "0",
        }

    def record(self, func, body):
        entry = {"func": func, "input": body}
        with self.lock:
            self.journal.append(entry)
            if self.journal_path:
                with open(self.journal_path, "a", encoding="utf-8") as f:
                    f.write(json.dumps(entry, ensure_ascii=False) + "\n")
            return len(self.journal)

    # -- G2 functions ---------------------------------------------------------------------------------
    def GetUsers(self, inp):
        return numbered([self.user_entry(u) for u in self.users()])

    def GetAuthUsers(self, inp):
        return numbered([{"AuthUserId": u.get("authuserid") or str(u["id"]), "Name": u["name"], "AuthRole": u.get("role", "")}
                         for u in self.users() if not u.get("disabled")])

    def GetPacs(self, inp):
        frg, anchor = fold(inp.get("nameFrg")), str(inp.get("lastPat") or "")
        num = int(inp.get("num") or 100)
        forward = str(inp.get("direct", "1")) != "-1"
        rows = [(f'{self.full_name(p)}|{p["rc"]}|{p["id"]}', p) for p in self.sorted_patients()
                if not frg or fold(self.full_name(p)).startswith(frg) or norm_rc(p["rc"]).startswith(norm_rc(frg))]
        keys = [(fold(self.full_name(p)), norm_rc(p["rc"]), p["id"]) for _, p in rows]
        if anchor:
            a = anchor.split("|")
            akey = (fold(a[0]), norm_rc(a[1]) if len(a) > 1 else "", a[2] if len(a) > 2 else "")
            rows = [r for r, k in zip(rows, keys) if (k > akey if forward else k < akey)]
        rows = rows[:num] if forward else rows[-num:]   # the num patients next to the anchor, in ascending order
        return numbered([f'{text}|{"1" if p.get("excluded") else "0"}' for text, p in rows])

    def GetPacI(self, inp):
        p = self.patient(inp.get("PAC"))
        if p is None:
            return {"result": ""}
        return {"result": "|".join([self.full_name(p), p["rc"], p["id"], p.get("mobile", ""), p.get("email", ""),
                                    p.get("phone", ""), p.get("zp", "")])}

    def GetPacsIV(self, inp):
        query = inp.get("query") or ["paci"]
        result = []
        for pac_id in inp.get("pacs") or []:
            p = self.patient(pac_id)
            item = {"id": str(pac_id)}
            if p is not None:
                if "paci" in query:
                    item["paci"] = self.paci(p)
                if "pacinote" in query:
                    item["pacinote"] = {"alergy": p.get("alergy", ""), "note": p.get("note", "")}
                for part in ("pacilastvisit", "pacilastprevention", "pacifinancies"):
                    if part in query and part in p:
                        item[part] = p[part]
            result.append(item)
        return {"result": result}

    def GetUpdatedPacs(self, inp):
        refdt = str(inp.get("refdt") or "")
        return numbered([f'{p["id"]}|{self.full_name(p)}' for p in self.sorted_patients() if p.get("updated", "") >= refdt])

    def RCpac(self, inp):
        rc = norm_rc(inp.get("RC"))
        p = next((p for p in self.patients() if rc and norm_rc(p["rc"]) == rc), None)
        return {"PAC": p["id"] if p else ""}

    def UConf(self, inp):
        confs = self.data.get("uconf", {})
        merged = json.loads(json.dumps(confs.get("default", {})))
        for section, values in confs.get(str(inp.get("userid")), {}).items():
            merged.setdefault(section, {}).update(values)
        return merged

    def EServInf(self, inp):
        inst = self.data.get("institution", {})
        out = {"result": f'{inst.get("vxinstitutionid", "")}|{inst.get("name", "")}'}
        if str(inp.get("includeKey")) == "1" and inst.get("key"):
            out["key"] = inst["key"]
        return out

    def LogAppCh(self, inp):
        return {"result": str(self.record("LogAppCh", inp))}

    def LogEvent(self, inp):
        return {"result": str(self.record("LogEvent", inp))}

    def MapUsrAV(self, inp):
        out = {}
        for key, value in inp.items():
            if not isinstance(value, dict):
                continue
            p = self.patient((value.get("patient") or {}).get("patientaisid"))
            if p is not None:
                out[key] = {"patient": {"patientaisid": p["id"], "vxpatientuid": p.get("vxpatientuid", ""),
                                        "lastname": p["lastname"], "firstname": p["firstname"], "dayofbirth": p.get("dayofbirth", "")}}
        return out

    def MapUsrE(self, inp):
        p = self.find_patient(inp.get("patient") if isinstance(inp.get("patient"), dict) else inp)
        return {"patient": {"patientaisid": p["id"]}} if p else {}

    def ValidApp(self, inp):
        p = self.find_patient(inp.get("patient"))
        if p is None and isinstance(inp.get("broker"), dict):
            p = self.find_patient(inp["broker"])
        if p is None:
            return {}
        return {"patient": {"patientaisid": p["id"]}, "recommendedoperation": "reject" if p.get("excluded") else "accept"}

    FUNCTIONS = ("GetUsers", "GetAuthUsers", "GetPacs", "GetPacsIV", "GetPacI", "GetUpdatedPacs", "RCpac", "UConf",
                 "EServInf", "LogAppCh", "LogEvent", "MapUsrAV", "MapUsrE", "ValidApp")

    def invoke(self, request):
        dbid = str(request.get("dbid") or "").replace("-", "").lower()
        if dbid != self.dbid:
            raise LookupError(f"unknown dbid {request.get('dbid')}")
        func = request.get("func")
        if func not in self.FUNCTIONS:
            raise LookupError(f"unknown G2 function {func}")
        return getattr(self, func)(request.get("input") or {})


class Handler(BaseHTTPRequestHandler):
    practice = None

    def reply(self, status, obj):
        body = json.dumps(obj, ensure_ascii=False).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        if self.path.split("?")[0] == "/servercore/G2/Journal":   # what was logged (LogAppCh, LogEvent), for tests
            with self.practice.lock:
                return self.reply(200, self.practice.journal)
        if self.path.split("?")[0] != "/servercore/G2/GetAisList":
            return self.reply(404, {"error": "not found"})
        d = self.practice.data
        self.reply(200, {"aisinfos": [{"dbid": self.practice.dbid, "aistype": d["aistype"], "aisurl": d["aisurl"]}]})

    def do_POST(self):
        if self.path.split("?")[0] != "/servercore/G2/G2Invoke":
            return self.reply(404, {"error": "not found"})
        try:
            request = json.loads(self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8-sig"))
            self.reply(200, self.practice.invoke(request))
        except LookupError as e:
            self.reply(404, {"error": str(e)})
        except (ValueError, TypeError, KeyError) as e:
            self.reply(400, {"error": str(e)})


def main():
    ap = argparse.ArgumentParser(description=__doc__)
    ap.add_argument("--host", default="127.0.0.1")
    ap.add_argument("--port", type=int, default=12385)
    ap.add_argument("--data", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "practice.json"))
    ap.add_argument("--journal", default="")
    args = ap.parse_args()
    with open(args.data, encoding="utf-8") as f:
        Handler.practice = Practice(json.load(f), args.journal)
    server = ThreadingHTTPServer((args.host, args.port), Handler)
    print(f"G2 stand-in on http://{args.host}:{args.port}/servercore/G2/ (practice {Handler.practice.dbid})", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()

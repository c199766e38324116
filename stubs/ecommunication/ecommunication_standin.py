#!/usr/bin/env python3
# Stand-in for the vendor's eCommunication (SMS) service of a practice, http://127.0.0.1:12382/a/<dbid>/ecommunication/ecommunication-1/:
# - msql.svc: takes the messages the client's SMS component sends (POST of a DataItem with SmsId, MobileTerm, Text, IdUser) and holds them;
#   a POST of <Refresh DaysOffset="30" SmsId=""/> finds again the delivery status of the messages taken in the last DaysOffset days (or of
#   the one SmsId) and answers their ids;
# - EmessageService.svc: SOAP IeMessageForEbookingServer.GetEventsSmsTrueStatus(Guid[]) as the EBooking server calls it: for every held
#   message asked for, its delivery status ("0" delivered to a mobile number, "1" not deliverable), the time it was taken and its sender.
# Port 12382 is shared with the print renderer: ebprint_standin.py serves handle() under /a/; alone: python3 ecommunication_standin.py [--port 12382]
import argparse
import re
import threading
import xml.etree.ElementTree as ET
from datetime import datetime, timedelta
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

SOAP = "http://schemas.xmlsoap.org/soap/envelope/"
NS = "http://cz.valvivex.com/"
ARRAYS = "http://schemas.microsoft.com/2003/10/Serialization/Arrays"
EMPTY_GUID = "00000000-0000-0000-0000-000000000000"

messages = {}   # SmsId (lower case) -> {"number", "status", "date", "user"}
lock = threading.Lock()


def delivery(number):
    return "0" if re.fullmatch(r"\+?\d{9,15}", number) else "1"


def hold(item):
    sms_id = (item.get("SmsId") or "").strip().lower()
    if not sms_id:
        raise ValueError("DataItem without SmsId")
    number = re.sub(r"[\s/-]", "", item.get("MobileTerm") or "")
    with lock:
        messages[sms_id] = {"number": number, "status": delivery(number),
                            "date": datetime.now().isoformat(timespec="seconds"),
                            "user": item.get("IdUser") or "0"}
    return sms_id


def refresh(item):
    since = datetime.now() - timedelta(days=int(item.get("DaysOffset") or "0"))
    only = (item.get("SmsId") or "").strip().lower()
    with lock:
        found = [i for i, m in messages.items() if (i == only if only else datetime.fromisoformat(m["date"]) >= since)]
        for i in found:
            messages[i]["status"] = delivery(messages[i]["number"])
    return found


def true_status(envelope):
    ids = [e.text.strip().lower() for e in envelope.iter("{%s}guid" % ARRAYS) if e.text]
    out = ET.Element("{%s}Envelope" % SOAP)
    result = ET.SubElement(ET.SubElement(ET.SubElement(out, "{%s}Body" % SOAP), "{%s}GetEventsSmsTrueStatusResponse" % NS),
                           "{%s}GetEventsSmsTrueStatusResult" % NS)
    with lock:
        for sms_id in ids:
            held = messages.get(sms_id)
            if held is None:
                continue
            doc = ET.SubElement(result, "{%s}EmessageEventDoc" % NS)
            # members in the order of the data contract (alphabetical)
            for name, value in (("Date", held["date"]), ("Id", sms_id), ("ReplySmsDate", "0001-01-01T00:00:00"),
                                ("ReplySmsId", EMPTY_GUID), ("ReplySmsResult", ""), ("Status", held["status"]),
                                ("UserId", held["user"] if held["user"].isdigit() else "0")):
                ET.SubElement(doc, "{%s}%s" % (NS, name)).text = value
    return ET.tostring(out, encoding="utf-8", xml_declaration=True)


def handle(body):
    """POST under /a/<dbid>/ecommunication/ecommunication-1/: a SOAP call, or messages to hold -> (status, content type, bytes)."""
    root = ET.fromstring(body)
    if root.tag == "{%s}Envelope" % SOAP:
        return 200, "text/xml; charset=utf-8", true_status(root)
    if root.tag == "Refresh":
        return 200, "text/plain; charset=utf-8", "\n".join(refresh(root)).encode("utf-8")
    items = [root] if root.tag == "DataItem" else list(root.iter("DataItem"))
    held = [hold(item) for item in items]
    return 200, "text/plain; charset=utf-8", "\n".join(held).encode("utf-8")


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if "/ecommunication/" not in self.path:
            status, ctype, data = 404, "text/plain; charset=utf-8", b"not found"
        else:
            try:
                status, ctype, data = handle(body)
            except (ET.ParseError, ValueError) as e:
                status, ctype, data = 400, "text/plain; charset=utf-8", str(e).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def main():
    ap = argparse.ArgumentParser()
    ap.add_argument("--port", type=int, default=12382)
    args = ap.parse_args()
    ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()


if __name__ == "__main__":
    main()

# STAND-IN for the companion app on an Android phone, for runs on this machine only. adb.exe's
# server hands it each connection made to a PC port forwarded to the phone's port 53518. It speaks
# CoreAndroidSocket's framing and works on the phone's folder <data>/<serial>/.
import base64
import glob
import json
import os
import struct

SIGNATURE = 0x70F0F0F0


def read_exact(conn, count):
    data = b""
    while len(data) < count:
        chunk = conn.recv(count - len(data))
        if not chunk:
            raise EOFError()
        data += chunk
    return data


def read_request(conn):
    """A request: signature, fragment length and content length (big-endian), then the content."""
    signature, fragment_len, content_len = struct.unpack(">III", read_exact(conn, 12))
    if signature != SIGNATURE:
        raise EOFError()
    return fragment_len, read_exact(conn, content_len).decode("utf-8")


def packet(payload, last=True):
    """A reply packet: 8-byte big-endian length counting the 9-byte header, last flag, payload."""
    if isinstance(payload, str):
        payload = payload.encode("utf-8")
    return struct.pack(">qB", len(payload) + 9, 0 if last else 1) + payload


def serve(conn, root, serial):
    folder = os.path.join(root, serial)
    with conn:
        if not os.path.isfile(os.path.join(folder, ".running")):
            # nothing listens on the phone's port: adb takes what was sent and closes the connection
            conn.settimeout(2)
            try:
                conn.recv(65536)
            except OSError:
                pass
            return
        try:
            while True:
                fragment_len, content = read_request(conn)
                handle(conn, folder, fragment_len, content)
        except (EOFError, OSError):
            pass


def load(folder, name, default):
    path = os.path.join(folder, name)
    if not os.path.isfile(path):
        return default
    with open(path, encoding="utf-8") as f:
        return json.load(f)


def save(folder, name, data):
    with open(os.path.join(folder, name), "w", encoding="utf-8") as f:
        json.dump(data, f, ensure_ascii=False, indent=1)


def next_id(items, key="id"):
    return str(max([int(i.get(key) or 0) for i in items] + [0]) + 1)


def file_bytes(pattern):
    found = sorted(glob.glob(pattern))
    if not found:
        return b"0003"
    with open(found[0], "rb") as f:
        return f.read()


def listed(items):
    return json.dumps(items, ensure_ascii=False) if items else "0003"


def stream(conn, items):
    """A stream: one packet per item, then END."""
    for item in items:
        conn.sendall(packet(json.dumps(item, ensure_ascii=False), last=False))
    conn.sendall(packet("END"))


def remove(folder, name, key, value):
    items = load(folder, name, [])
    kept = [i for i in items if str(i.get(key)) != str(value)]
    save(folder, name, kept)
    return "0000" if len(kept) < len(items) else "0003"


def device(folder, action, params, conn):
    info = load(folder, "device.json", {})
    if action == "SHAKEHAND":
        return "0000"
    if action == "QUERY":
        return json.dumps(info, ensure_ascii=False)
    if action == "STORAGE":
        return json.dumps(load(folder, "storage.json", []))
    if action == "ROOTSTATE":
        dirs = ["system/bin", "system/xbin", "system/sbin", "sbin", "vendor/bin"]
        return "0000" if any(os.path.isfile(os.path.join(folder, "fs", d, "su")) for d in dirs) else "0001"
    return "0001"


def contact(folder, action, params, conn):
    contacts = load(folder, "contacts.json", [])
    if action == "QUERY":
        return stream(conn, contacts)
    if action == "THUMBNAIL":
        return file_bytes(os.path.join(folder, "contact_photos", params.get("contactID", "") + ".*"))
    if action == "IMPORT":
        item = json.loads(params["ADDCONTACT"])
        item["id"] = next_id(contacts)
        photo = item.pop("contactPhoto", None)
        if photo:
            os.makedirs(os.path.join(folder, "contact_photos"), exist_ok=True)
            with open(os.path.join(folder, "contact_photos", item["id"] + ".jpg"), "wb") as f:
                f.write(base64.b64decode(photo))
        item["isImage"] = bool(photo)
        save(folder, "contacts.json", contacts + [item])
        return "0000"
    if action == "DELETE":
        return remove(folder, "contacts.json", "id", params.get("contactID"))
    return "0001"


def sms(folder, action, params, conn):
    threads = load(folder, "sms.json", [])
    info = load(folder, "device.json", {})
    if action == "QUERY" and "attchmentId" in params:
        return file_bytes(os.path.join(folder, "sms_attachments", params["attchmentId"] + "*"))
    if action == "QUERY":
        return stream(conn, threads)
    if action == "THUMBNAIL":
        return file_bytes(os.path.join(folder, "contact_photos", params.get("contactId", "") + ".*"))
    if action == "IMPORT":
        item = json.loads(params["ADDSMS"])
        item.pop("headerImage", None)
        same = [t for t in threads if t.get("threadsname") == item.get("threadsname")]
        if same:
            same[0]["smsList"] = same[0].get("smsList", []) + item.get("smsList", [])
        else:
            threads.append(item)
        save(folder, "sms.json", threads)
        return "0000"
    if action == "CHECKSMSDEFAPP":
        return "0000" if info.get("defaultSmsApp") else "0001"
    if action == "SETSMSAPP":
        # The owner accepts the phone's dialog: the companion becomes the default SMS app, or
        # hands that role back when it already holds it.
        info["defaultSmsApp"] = not info.get("defaultSmsApp")
        save(folder, "device.json", info)
        return "0000"
    return "0001"


def calllog(folder, action, params, conn):
    calls = load(folder, "calllog.json", [])
    if action == "QUERY":
        return listed(calls)
    if action == "IMPORT":
        calls.append({"id": next_id(calls), "number": params.get("number"), "duration": params.get("duration"),
                      "Date": params.get("date"), "type": params.get("type")})
        save(folder, "calllog.json", calls)
        return "0000"
    if action == "DELETE":
        return remove(folder, "calllog.json", "id", params.get("callId"))
    return "0001"


def calendar(folder, action, params, conn):
    calendars = load(folder, "calendars.json", [])
    events = load(folder, "events.json", [])
    if action == "QUERY":
        return listed(calendars if params.get("tableName") == "calendar" else events)
    if action == "IMPORT":
        if not any(c.get("id") == params.get("calendarid") for c in calendars):
            return "0001"
        events.append({"id": next_id(events), "calendarId": params["calendarid"], "title": params.get("title"),
                       "description": params.get("description"), "dtstart": int(params.get("dtstart") or 0),
                       "dtend": int(params.get("dtend") or 0)})
        save(folder, "events.json", events)
        return "0000"
    if action == "DELETE":
        return remove(folder, "events.json", "id", params.get("contactID"))
    return "0001"


def log(folder, action, params, conn):
    return listed(load(folder, "log.json", []))


def permission(folder, action, params, conn):
    return "0000" if load(folder, "device.json", {}).get("permissionsGranted") else "0001"


HANDLERS = {"DEVICE": device, "CONTACT": contact, "SMS": sms, "CALLLOG": calllog, "CALENDAR": calendar,
            "LOG": log, "RequestPermission": permission}


def handle(conn, folder, fragment_len, content):
    command = json.loads(content)
    handler = HANDLERS.get(command.get("Category"))
    reply = handler(folder, command.get("Action"), command.get("Params") or {}, conn) if handler else "0001"
    if reply is not None:
        conn.sendall(packet(reply))

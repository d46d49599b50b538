# STAND-IN for the companion app on an Android phone, for runs on this machine only. adb.exe's
# server hands it each connection made to a PC port forwarded to the phone's port 53518. It speaks
# CoreAndroidSocket's framing and works on the phone's folder <data>/<serial>/.
import base64
import glob
import json
import os
import shutil
import struct
import zlib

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


def contact_photo(folder, contact_id):
    return file_bytes(os.path.join(folder, "contact_photos", contact_id + ".*"))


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


def device(folder, action, params, conn, fragment_len):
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


def contact(folder, action, params, conn, fragment_len):
    contacts = load(folder, "contacts.json", [])
    if action == "QUERY":
        return stream(conn, contacts)
    if action == "THUMBNAIL":
        return contact_photo(folder, params.get("contactID", ""))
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


def sms(folder, action, params, conn, fragment_len):
    threads = load(folder, "sms.json", [])
    info = load(folder, "device.json", {})
    if action == "QUERY" and "attchmentId" in params:
        return file_bytes(glob.escape(os.path.join(folder, "sms_attachments", os.path.basename(params["attchmentId"]))))
    if action == "QUERY":
        return stream(conn, threads)
    if action == "THUMBNAIL":
        return contact_photo(folder, params.get("contactId", ""))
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


def calllog(folder, action, params, conn, fragment_len):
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


def calendar(folder, action, params, conn, fragment_len):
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


def log(folder, action, params, conn, fragment_len):
    return listed(load(folder, "log.json", []))


def permission(folder, action, params, conn, fragment_len):
    return "0000" if load(folder, "device.json", {}).get("permissionsGranted") else "0001"


STORAGE = "/storage/emulated/0"
RECYCLE_BIN = STORAGE + "/.recycle"  # deleted media the phone still keeps; QUERY_DELETE lists them
KINDS = {"IMAGE": ((".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp"), "Pictures"),
         "VIDEO": ((".mp4", ".3gp", ".mkv", ".avi", ".mov", ".webm"), "Movies"),
         "AUDIO": ((".mp3", ".m4a", ".aac", ".wav", ".ogg", ".flac"), "Music")}


def local(folder, device_path):
    return os.path.join(folder, "fs", device_path.lstrip("/"))


def media_files(folder, extensions, device_root=STORAGE):
    """The media store: files of the kind under the shared storage (or the recycle bin), hidden folders left out."""
    root = local(folder, device_root)
    found = []
    for path, dirs, files in os.walk(root):
        dirs[:] = sorted(d for d in dirs if not d.startswith("."))
        for name in sorted(files):
            if name.lower().endswith(extensions):
                full = os.path.join(path, name)
                device_path = device_root + "/" + os.path.relpath(full, root).replace(os.sep, "/")
                found.append((str(zlib.crc32(device_path.encode("utf-8"))), name, device_path, os.stat(full)))
    return found


def send_file(conn, path):
    """An export: the FileInfoData packet, then the raw bytes."""
    if not os.path.isfile(path):
        conn.sendall(packet(json.dumps({"code": "0003", "fileLen": 0})))
        return
    conn.sendall(packet(json.dumps({"code": "0008", "fileLen": os.path.getsize(path)})))
    with open(path, "rb") as f:
        for chunk in iter(lambda: f.read(65536), b""):
            conn.sendall(chunk)


def receive_fragment(conn, folder, params, fragment_len):
    """One fragment of an import: appended to the file of its uniqueId, then acknowledged."""
    os.makedirs(os.path.join(folder, ".incoming"), exist_ok=True)
    with open(os.path.join(folder, ".incoming", os.path.basename(params["uniqueId"])), "ab") as f:
        f.write(read_exact(conn, fragment_len))
    conn.sendall(b"import_fragment_finished")


def sync(folder, category, params):
    """Ends an import: the received file goes into the kind's folder under a free name."""
    part = os.path.join(folder, ".incoming", os.path.basename(params.get("uniqueId", "")))
    if not os.path.isfile(part):
        return "0001"
    target_dir = local(folder, STORAGE + "/" + KINDS[category][1])
    os.makedirs(target_dir, exist_ok=True)
    name = os.path.basename(params.get("fileName") or params.get("audioName") or "import")
    stem, ext = os.path.splitext(name)
    count = 1
    while os.path.exists(os.path.join(target_dir, name)):
        name = "%s(%d)%s" % (stem, count, ext)
        count += 1
    shutil.move(part, os.path.join(target_dir, name))
    # the media store keeps what SYNC says of the file; later queries return it
    sent = {"title": params.get("audioTitle"), "singer": params.get("audioArtists"), "album": params.get("audioAlbum"),
            "duration": params.get("audioDuration") or params.get("videoDuration")}
    metadata = load(folder, "media.json", {})
    metadata[STORAGE + "/" + KINDS[category][1] + "/" + name] = {k: v for k, v in sent.items() if v}
    save(folder, "media.json", metadata)
    return "0000"


def delete_file(folder, *device_paths):
    removed = False
    for device_path in device_paths:
        if device_path and os.path.isfile(local(folder, device_path)):
            os.remove(local(folder, device_path))
            removed = True
    return "0000" if removed else "0003"


def image(folder, action, params, conn, fragment_len):
    if action == "QUERY" and params.get("tableName") == "thumbnails":
        thumbs = os.path.join(local(folder, STORAGE), "DCIM", ".thumbnails")
        items = [{"id": "t" + os.path.splitext(n)[0], "imageId": os.path.splitext(n)[0], "size": os.path.getsize(os.path.join(thumbs, n)),
                  "url": STORAGE + "/DCIM/.thumbnails/" + n} for n in sorted(os.listdir(thumbs))] if os.path.isdir(thumbs) else []
        return listed(items)
    if action in ("QUERY", "QUERY_DELETE"):
        root = STORAGE if action == "QUERY" else RECYCLE_BIN
        return listed([{"id": i, "name": n, "url": u, "size": st.st_size, "dateAdded": int(st.st_mtime),
                        "dateModified": int(st.st_mtime), "isDelete": root == RECYCLE_BIN}
                       for i, n, u, st in media_files(folder, KINDS["IMAGE"][0], root)])
    if action in ("THUMBNAIL", "ExportFileBytes"):
        paths = [params.get("thumbnailImagePath"), params.get("realImagePath")] if action == "THUMBNAIL" else [params.get("realImagePath")]
        for path in paths:
            if path and path != "0*#&" and os.path.isfile(local(folder, path)):
                return file_bytes(local(folder, path))
        return "0003"
    if action == "DELETE":
        return delete_file(folder, params.get("imageUrl"), params.get("thumbnailUrl"))
    return media(folder, "IMAGE", action, params, conn, fragment_len)


def media(folder, category, action, params, conn, fragment_len):
    if action in ("QUERY", "QUERY_DELETE"):
        root = STORAGE if action == "QUERY" else RECYCLE_BIN
        metadata = load(folder, "media.json", {})
        return listed([dict({"id": i, "name": n, "title": os.path.splitext(n)[0], "url": u, "size": st.st_size,
                             "time": int(st.st_mtime), "isDelete": root == RECYCLE_BIN}, **metadata.get(u, {}))
                       for i, n, u, st in media_files(folder, KINDS[category][0], root)])
    if action == "EXPORT":
        return send_file(conn, local(folder, params.get("sourcePath", "")))
    if action == "IMPORT":
        return receive_fragment(conn, folder, params, fragment_len)
    if action == "SYNC":
        return sync(folder, category, params)
    if action == "DELETE":
        return delete_file(folder, params.get("videoUrl"))
    return "0001"


def document(folder, action, params, conn, fragment_len):
    if action == "EXPORT":
        return send_file(conn, local(folder, params.get("sourcePath", "")))
    path = params.get("Path", STORAGE)
    if params.get("Kind"):
        path = STORAGE + path
    root = local(folder, path)
    items = []
    for current, dirs, files in os.walk(root):
        dirs.sort()
        parent = os.path.basename(current)
        for name in dirs + sorted(files):
            full = os.path.join(current, name)
            items.append({"fileName": name, "filePath": path + "/" + os.path.relpath(full, root).replace(os.sep, "/"),
                          "parentName": parent, "isFile": os.path.isfile(full),
                          "fileSize": os.path.getsize(full) if os.path.isfile(full) else 0})
    return stream(conn, items)


def line(folder, action, params, conn, fragment_len):
    path = local(folder, params.get("attachement_local_uri", ""))
    if action == "EXPORT":
        return send_file(conn, path)
    return file_bytes(path) if os.path.isfile(path) else "0003"


HANDLERS = {"IMAGE": image, "VIDEO": lambda *a: media(a[0], "VIDEO", *a[1:]), "AUDIO": lambda *a: media(a[0], "AUDIO", *a[1:]),
            "DOUCMENT": document, "LINE": line, "DEVICE": device, "CONTACT": contact, "SMS": sms, "CALLLOG": calllog, "CALENDAR": calendar,
            "LOG": log, "RequestPermission": permission}


def handle(conn, folder, fragment_len, content):
    command = json.loads(content)
    handler = HANDLERS.get(command.get("Category"))
    reply = handler(folder, command.get("Action"), command.get("Params") or {}, conn, fragment_len) if handler else "0001"
    if reply is not None:
        conn.sendall(packet(reply))

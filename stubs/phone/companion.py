# STAND-IN for the companion app on an Android phone, for runs on this machine only. adb.exe's
# server hands it each connection made to a PC port forwarded to the phone's port 53518. It speaks
# CoreAndroidSocket's framing and works on the phone's folder <data>/<serial>/.
import os
import socket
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
            return  # nothing listens on the phone's port: adb closes the connection
        try:
            while True:
                fragment_len, content = read_request(conn)
                handle(conn, folder, fragment_len, content)
        except (EOFError, OSError):
            pass


def handle(conn, folder, fragment_len, content):
    conn.sendall(packet('{"code":"0001"}'))

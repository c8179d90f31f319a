#!/usr/bin/env python3
# Stand-in for the Google Cloud Storage JSON API (storage/v1), for running BrisaTec.Sys.Io.Cloud's
# GS:// back end (Google.Cloud.Storage.V1) on this machine: point the client at it with
# STORAGE_EMULATOR_HOST=127.0.0.1:PORT. Only the calls that library makes: buckets (get, list,
# insert), objects (get, media download, resumable and simple upload, list with prefix and
# delimiter, delete, copy/rewrite). Data is kept in memory; no authentication.
# Start: python3 stubs/gcs-server/gcs_server.py [port]   (default 4443, loopback only)
import base64
import gzip
import hashlib
import json
import sys
import threading
import uuid
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, quote, unquote, urlsplit

buckets = {}   # name -> {"meta": {...}, "objects": {name: {"meta": {...}, "data": bytes}}}
uploads = {}   # upload id -> {"bucket", "name", "data": bytearray}
lock = threading.Lock()


def crc32c(data):
    crc = 0xFFFFFFFF
    for byte in data:
        crc ^= byte
        for _ in range(8):
            crc = (crc >> 1) ^ (0x82F63B78 if crc & 1 else 0)
    return base64.b64encode((crc ^ 0xFFFFFFFF).to_bytes(4, "big")).decode()


def now():
    return datetime.now(timezone.utc).strftime("%Y-%m-%dT%H:%M:%S.%f")[:-3] + "Z"


def bucket_meta(name, location="US"):
    return {"kind": "storage#bucket", "id": name, "name": name, "location": location,
            "timeCreated": now(), "updated": now(), "storageClass": "STANDARD"}


def object_meta(bucket, name, data, content_type=None):
    return {"kind": "storage#object", "id": bucket + "/" + name, "bucket": bucket, "name": name,
            "size": str(len(data)), "generation": str(int(datetime.now().timestamp() * 1000000)),
            "contentType": content_type or "application/octet-stream",
            "md5Hash": base64.b64encode(hashlib.md5(data).digest()).decode(), "crc32c": crc32c(data),
            "timeCreated": now(), "updated": now()}


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *args):
        pass

    def send_json(self, status, body=None, headers=None):
        data = b"" if body is None else json.dumps(body).encode()
        self.send_response(status)
        for k, v in (headers or {}).items():
            self.send_header(k, v)
        if body is not None:
            self.send_header("Content-Type", "application/json; charset=UTF-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def error(self, status, message):
        self.send_json(status, {"error": {"code": status, "message": message,
                                          "errors": [{"message": message, "domain": "global",
                                                      "reason": "notFound" if status == 404 else "invalid"}]}})

    def body(self):
        if self.headers.get("Transfer-Encoding", "").lower() == "chunked":
            data = b""
            while True:
                size = int(self.rfile.readline().split(b";")[0], 16)
                chunk = self.rfile.read(size + 2)[:size]
                if size == 0:
                    break
                data += chunk
        else:
            length = int(self.headers.get("Content-Length") or 0)
            data = self.rfile.read(length) if length else b""
        if self.headers.get("Content-Encoding", "").lower() == "gzip":
            data = gzip.decompress(data)
        return data

    def route(self):
        url = urlsplit(self.path)
        parts = url.path.split("/")
        query = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        # drop the "", optional "download"/"upload", "storage", "v1"
        kind = ""
        while parts and parts[0] in ("", "download", "upload", "storage", "v1"):
            if parts[0] in ("download", "upload"):
                kind = parts[0]
            parts = parts[1:]
        return kind, [unquote(p) for p in parts], query

    def do_GET(self):
        kind, p, q = self.route()
        with lock:
            if p == ["b"]:
                return self.send_json(200, {"kind": "storage#buckets", "items": [b["meta"] for b in buckets.values()]})
            if len(p) < 2 or p[0] != "b" or p[1] not in buckets:
                return self.error(404, "The specified bucket does not exist.")
            bucket = buckets[p[1]]
            if len(p) == 2:
                return self.send_json(200, bucket["meta"])
            if p[2:] == ["o"]:
                return self.list_objects(p[1], bucket, q)
            if len(p) == 4 and p[2] == "o":
                obj = bucket["objects"].get(p[3])
                if obj is None:
                    return self.error(404, "No such object: %s/%s" % (p[1], p[3]))
                if q.get("alt") == "media":
                    data = obj["data"]
                    self.send_response(200)
                    self.send_header("Content-Type", obj["meta"]["contentType"])
                    self.send_header("Content-Length", str(len(data)))
                    self.send_header("x-goog-hash", "crc32c=%s,md5=%s" % (obj["meta"]["crc32c"], obj["meta"]["md5Hash"]))
                    self.end_headers()
                    self.wfile.write(data)
                    return
                return self.send_json(200, obj["meta"])
        self.error(404, "not found")

    def list_objects(self, name, bucket, q):
        prefix = q.get("prefix", "")
        delimiter = q.get("delimiter", "")
        items, prefixes = [], set()
        for key in sorted(bucket["objects"]):
            if not key.startswith(prefix):
                continue
            rest = key[len(prefix):]
            if delimiter and delimiter in rest:
                prefixes.add(prefix + rest[:rest.index(delimiter) + len(delimiter)])
            else:
                items.append(bucket["objects"][key]["meta"])
        body = {"kind": "storage#objects", "items": items}
        if prefixes:
            body["prefixes"] = sorted(prefixes)
        self.send_json(200, body)

    def do_POST(self):
        kind, p, q = self.route()
        data = self.body()
        with lock:
            if p == ["b"]:
                meta = json.loads(data or b"{}")
                if meta["name"] in buckets:
                    return self.error(409, "bucket exists")
                buckets[meta["name"]] = {"meta": bucket_meta(meta["name"], meta.get("location", "US")), "objects": {}}
                return self.send_json(200, buckets[meta["name"]]["meta"])
            if len(p) < 2 or p[0] != "b" or p[1] not in buckets:
                return self.error(404, "The specified bucket does not exist.")
            if kind == "upload" and p[2:] == ["o"]:
                if q.get("uploadType") == "resumable":
                    meta = json.loads(data or b"{}")
                    upload_id = uuid.uuid4().hex
                    uploads[upload_id] = {"bucket": p[1], "name": meta.get("name") or q.get("name"),
                                          "contentType": meta.get("contentType"), "data": bytearray()}
                    location = "http://%s/upload/storage/v1/b/%s/o?uploadType=resumable&upload_id=%s" % (
                        self.headers.get("Host"), quote(p[1], safe=""), upload_id)
                    return self.send_json(200, None, {"Location": location})
                return self.store(p[1], q.get("name"), data, self.headers.get("Content-Type"))
            if len(p) == 9 and p[2] == "o" and p[4] in ("copyTo", "rewriteTo") and p[5] == "b" and p[7] == "o":
                src = buckets[p[1]]["objects"].get(p[3])
                if src is None:
                    return self.error(404, "No such object: %s/%s" % (p[1], p[3]))
                if p[6] not in buckets:
                    return self.error(404, "The specified bucket does not exist.")
                meta = object_meta(p[6], p[8], src["data"], src["meta"]["contentType"])
                buckets[p[6]]["objects"][p[8]] = {"meta": meta, "data": src["data"]}
                if p[4] == "copyTo":
                    return self.send_json(200, meta)
                return self.send_json(200, {"kind": "storage#rewriteResponse", "done": True, "resource": meta,
                                            "totalBytesRewritten": meta["size"], "objectSize": meta["size"]})
        self.error(404, "not found")

    def store(self, bucket, name, data, content_type):
        meta = object_meta(bucket, name, bytes(data), content_type)
        buckets[bucket]["objects"][name] = {"meta": meta, "data": bytes(data)}
        return self.send_json(200, meta)

    def do_PUT(self):
        kind, p, q = self.route()
        data = self.body()
        with lock:
            upload = uploads.get(q.get("upload_id"))
            if upload is None:
                return self.error(404, "no such upload")
            upload["data"].extend(data)
            # "bytes a-b/total", "bytes */total" or "bytes a-b/*" (more to come)
            content_range = self.headers.get("Content-Range", "")
            total = content_range.rsplit("/", 1)[-1] if "/" in content_range else str(len(upload["data"]))
            if total == "*" or int(total) > len(upload["data"]):
                headers = {"Range": "bytes=0-%d" % (len(upload["data"]) - 1)} if upload["data"] else {}
                return self.send_json(308, None, headers)
            del uploads[q["upload_id"]]
            if upload["bucket"] not in buckets:
                return self.error(404, "The specified bucket does not exist.")
            return self.store(upload["bucket"], upload["name"], upload["data"], upload["contentType"])

    def do_DELETE(self):
        kind, p, q = self.route()
        with lock:
            if len(p) == 4 and p[0] == "b" and p[1] in buckets and p[3] in buckets[p[1]]["objects"]:
                del buckets[p[1]]["objects"][p[3]]
                return self.send_json(204)
        self.error(404, "not found")


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 4443
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()

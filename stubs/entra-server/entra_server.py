#!/usr/bin/env python3
# Stand-in for Microsoft Entra ID sign-in and Microsoft Graph, for running 004 AzureCommon's group
# lookup on this machine. Two faces on one loopback port:
# - an HTTPS proxy (point the client at it with https_proxy=http://127.0.0.1:PORT): a CONNECT to a
#   login host is answered here over TLS with a certificate made at start for those hosts; its PEM
#   file is printed, to be trusted by the client (cert-sync --user). It serves the OAuth 2.0
#   client-credentials token request (POST /{tenant}/oauth2/v2.0/token) for the apps of a tenant.
# - Graph v1.0 over plain HTTP (GraphBaseUrl=http://127.0.0.1:PORT/v1.0): GET
#   /users/{upn}/transitiveMemberOf with a token it issued: the groups holding the user, directly or
#   through nested groups, in pages with @odata.nextLink.
# The directory is a JSON file: {"tenantId": {"apps": {"clientId": "secret"}, "users": ["upn"],
#   "groups": [{"id": "...", "displayName": "...", "members": ["upn or group id"]}]}}
# Start: python3 stubs/entra-server/entra_server.py DIRECTORY.json [page size]
# It prints "port N" and "certificate FILE", then serves until killed.
import json
import os
import socket
import ssl
import subprocess
import sys
import tempfile
import threading
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, quote, unquote, urlsplit

LOGIN_HOSTS = ["login.microsoftonline.com", "login.microsoftonline.us"]
directory = {}
page_size = 100
tokens = {}   # access token -> tenant id
lock = threading.Lock()


def transitive_groups(tenant, member):
    groups = tenant.get("groups", [])
    found, queue = [], [member]
    while queue:
        current = queue.pop()
        for group in groups:
            if current in group.get("members", []) and group not in found:
                found.append(group)
                queue.append(group["id"])
    return found


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *args):
        pass

    def send_json(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_CONNECT(self):
        host = self.path.split(":")[0]
        if host not in LOGIN_HOSTS:
            self.send_error(502, "only the sign-in hosts are served here")
            return
        self.send_response(200, "Connection established")
        self.end_headers()
        self.wfile.flush()
        tls = self.server.tls.wrap_socket(self.connection, server_side=True)
        Handler(tls, self.client_address, self.server)
        self.close_connection = True

    def do_POST(self):
        parts = urlsplit(self.path).path.strip("/").split("/")
        form = parse_qs(self.rfile.read(int(self.headers.get("Content-Length", 0))).decode())
        value = lambda name: form.get(name, [""])[0]
        if len(parts) != 4 or parts[1:] != ["oauth2", "v2.0", "token"]:
            self.send_json(404, {"error": "invalid_request", "error_description": "no such endpoint"})
            return
        tenant = directory.get(parts[0])
        if tenant is None:
            self.send_json(400, {"error": "invalid_request", "error_description": "tenant not found"})
        elif value("grant_type") != "client_credentials":
            self.send_json(400, {"error": "unsupported_grant_type", "error_description": value("grant_type")})
        elif tenant.get("apps", {}).get(value("client_id")) != value("client_secret") or not value("client_secret"):
            self.send_json(401, {"error": "invalid_client", "error_description": "invalid client secret"})
        else:
            token = uuid.uuid4().hex
            with lock:
                tokens[token] = parts[0]
            self.send_json(200, {"token_type": "Bearer", "expires_in": 3599, "ext_expires_in": 3599, "access_token": token})

    def do_GET(self):
        url = urlsplit(self.path)
        parts = [unquote(p) for p in url.path.strip("/").split("/")]
        with lock:
            tenant_id = tokens.get(self.headers.get("Authorization", "")[len("Bearer "):])
        if tenant_id is None:
            self.send_json(401, {"error": {"code": "InvalidAuthenticationToken", "message": "Access token is missing or invalid."}})
            return
        if len(parts) != 4 or parts[0] != "v1.0" or parts[1] != "users" or parts[3] != "transitiveMemberOf":
            self.send_json(400, {"error": {"code": "BadRequest", "message": "Unsupported request: " + url.path}})
            return
        tenant = directory[tenant_id]
        if parts[2] not in tenant.get("users", []):
            self.send_json(404, {"error": {"code": "Request_ResourceNotFound", "message": "Resource '" + parts[2] + "' does not exist."}})
            return
        groups = transitive_groups(tenant, parts[2])
        skip = int(parse_qs(url.query).get("$skiptoken", ["0"])[0])
        body = {"value": [{"@odata.type": "#microsoft.graph.group", "id": g["id"], "displayName": g["displayName"]}
                          for g in groups[skip:skip + page_size]]}
        if skip + page_size < len(groups):
            host = self.headers.get("Host")
            body["@odata.nextLink"] = "http://" + host + url.path + "?$skiptoken=" + str(skip + page_size)
        self.send_json(200, body)


def certificate():
    folder = tempfile.mkdtemp()
    cert, key = os.path.join(folder, "login.pem"), os.path.join(folder, "login.key")
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "2",
                    "-keyout", key, "-out", cert, "-subj", "/CN=" + LOGIN_HOSTS[0],
                    "-addext", "subjectAltName=" + ",".join("DNS:" + h for h in LOGIN_HOSTS)],
                   check=True, capture_output=True)
    return cert, key


def main():
    global directory, page_size
    with open(sys.argv[1]) as f:
        directory = json.load(f)
    if len(sys.argv) > 2:
        page_size = int(sys.argv[2])
    cert, key = certificate()
    server = ThreadingHTTPServer(("127.0.0.1", 0), Handler)
    server.tls = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    server.tls.load_cert_chain(cert, key)
    print("port", server.server_address[1], flush=True)
    print("certificate", cert, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()

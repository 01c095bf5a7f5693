#!/usr/bin/env python3
"""Stand-in for the ERP server: serves the agent API (pairing, print jobs, results) on 127.0.0.1
and lets the ERP side queue PDF jobs and read their status. Python 3 standard library only.

    python3 stubs/erp_server.py --port 8089 --code 123456

Agent API:  POST /api/agent/pair, GET /api/agent/jobs/next, POST /api/agent/jobs/{id}/result
ERP side:   POST /api/jobs?printer=NAME (body: PDF bytes), GET /api/jobs/{id}, GET /api/agents
"""
import argparse
import base64
import json
import secrets
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

lock = threading.Lock()
agents = {}  # token -> {"agentName", "printers"}
jobs = {}  # id -> {"id", "printer", "status", "error", "pdf"}
queue = []  # ids of queued jobs, oldest first
pairing_code = ""


class Handler(BaseHTTPRequestHandler):
    def send_json(self, status, body=None):
        data = b"" if body is None else json.dumps(body).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def read_body(self):
        return self.rfile.read(int(self.headers.get("Content-Length") or 0))

    def agent_token(self):
        auth = self.headers.get("Authorization") or ""
        token = auth[len("Bearer "):] if auth.startswith("Bearer ") else ""
        if token in agents:
            return token
        self.send_json(401, {"error": "Unbekanntes Token"})
        return None

    def do_GET(self):
        url = urlparse(self.path)
        parts = url.path.strip("/").split("/")
        with lock:
            if url.path == "/api/agent/jobs/next":
                if self.agent_token() is None:
                    return
                if not queue:
                    return self.send_json(204)
                job = jobs[queue.pop(0)]
                job["status"] = "sent"
                pdf = base64.b64encode(job["pdf"]).decode("ascii")
                return self.send_json(200, {"id": job["id"], "printer": job["printer"], "pdfBase64": pdf})
            if url.path == "/api/agents":
                return self.send_json(200, list(agents.values()))
            if len(parts) == 3 and parts[:2] == ["api", "jobs"] and parts[2] in jobs:
                job = jobs[parts[2]]
                return self.send_json(200, {k: job[k] for k in ("id", "printer", "status", "error")})
        self.send_json(404, {"error": "Nicht gefunden"})

    def do_POST(self):
        url = urlparse(self.path)
        parts = url.path.strip("/").split("/")
        body = self.read_body()
        with lock:
            if url.path == "/api/agent/pair":
                req = json.loads(body or b"{}")
                if req.get("pairingCode") != pairing_code:
                    return self.send_json(403, {"error": "Ungültiger Pairing-Code"})
                token = secrets.token_hex(16)
                agents[token] = {"agentName": req.get("agentName", ""), "printers": req.get("printers", [])}
                return self.send_json(200, {"token": token})
            if len(parts) == 5 and parts[:3] == ["api", "agent", "jobs"] and parts[4] == "result":
                if self.agent_token() is None:
                    return
                if parts[3] not in jobs:
                    return self.send_json(404, {"error": "Unbekannter Auftrag"})
                req = json.loads(body or b"{}")
                job = jobs[parts[3]]
                job["status"] = "done" if req.get("success") else "failed"
                job["error"] = req.get("error")
                return self.send_json(204)
            if url.path == "/api/jobs":
                printer = parse_qs(url.query).get("printer", [""])[0]
                if not printer:
                    return self.send_json(400, {"error": "printer fehlt"})
                job_id = secrets.token_hex(8)
                jobs[job_id] = {"id": job_id, "printer": printer, "status": "queued", "error": None, "pdf": body}
                queue.append(job_id)
                return self.send_json(201, {"id": job_id})
        self.send_json(404, {"error": "Nicht gefunden"})

    def log_message(self, fmt, *args):
        pass


def main():
    global pairing_code
    parser = argparse.ArgumentParser(description="Stand-in for the ERP server")
    parser.add_argument("--port", type=int, default=8089, help="0 picks a free port")
    parser.add_argument("--code", default="", help="pairing code; without it one is made")
    args = parser.parse_args()
    pairing_code = args.code or f"{secrets.randbelow(1000000):06d}"
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print(f"ERP server stand-in on http://127.0.0.1:{server.server_address[1]} pairing code {pairing_code}", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()

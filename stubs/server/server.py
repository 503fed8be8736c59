#!/usr/bin/env python3
"""Stand-in for the configuration service, the cab host and the error-report endpoint, on 127.0.0.1.

GET  /catalog?product=P&...          the catalog XML for product P, built from products/P/ (404 when unknown):
                                     release.txt gives the release values (key=value lines); each folder under
                                     shared/, core/ and partner/ is one cab, whose inf_name is the first .inf in it.
GET  /cabs/P/SECTION/NAME.cab        that folder packed on request with gcab, keeping its folders (404 when missing).
POST anything else                   an error report, kept as reports/N.json.
Usage: server.py [--port N] [--data DIR] [--reports DIR] [--chunk-delay SECONDS]
(--chunk-delay: a slow network, waiting that long before each KB of a response).
It prints "listening on PORT" once it serves.
"""
import argparse, os, subprocess, tempfile, time
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlparse, parse_qs
from xml.sax.saxutils import quoteattr

SECTIONS = ("shared", "core", "partner")


class Handler(BaseHTTPRequestHandler):
    def send(self, code, body=b"", content_type="text/plain"):
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        delay = self.server.options.chunk_delay
        step = 1024 if delay else max(len(body), 1)
        for start in range(0, len(body), step):
            time.sleep(delay)
            self.wfile.write(body[start:start + step])
            self.wfile.flush()

    def do_GET(self):
        url = urlparse(self.path)
        parts = url.path.strip("/").split("/")
        data = self.server.options.data
        if parts[0] == "catalog":
            product = parse_qs(url.query).get("product", [""])[0]
            folder = os.path.join(data, product)
            if not product or "/" in product or not os.path.isdir(folder):
                return self.send(404, b"unknown product")
            return self.send(200, catalog(folder, product, "http://" + self.headers["Host"]).encode(), "text/xml")
        if parts[0] == "cabs" and len(parts) == 4 and parts[3].endswith(".cab") and ".." not in parts:
            folder = os.path.join(data, parts[1], parts[2], parts[3][:-4])
            if os.path.isdir(folder):
                return self.send(200, pack(folder), "application/vnd.ms-cab-compressed")
        self.send(404, b"not found")

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        reports = self.server.options.reports
        os.makedirs(reports, exist_ok=True)
        with open(os.path.join(reports, "%d.json" % len(os.listdir(reports))), "wb") as f:
            f.write(body)
        self.send(200, b"{}", "application/json")


def catalog(folder, product, base):
    release = {}
    release_file = os.path.join(folder, "release.txt")
    if os.path.exists(release_file):
        release = dict(line.strip().split("=", 1) for line in open(release_file) if "=" in line)
    lines = ["<catalog relname=%s package_class=%s app_id=%s>" % tuple(
        quoteattr(release.get(k, "")) for k in ("relname", "package_class", "app_id"))]
    for section in SECTIONS:
        lines.append("  <%s>" % section)
        section_folder = os.path.join(folder, section)
        for name in sorted(os.listdir(section_folder)) if os.path.isdir(section_folder) else []:
            infs = [f for _, _, files in os.walk(os.path.join(section_folder, name)) for f in sorted(files) if f.endswith(".inf")]
            lines.append("    <cab name=%s inf_name=%s url=%s/>" % (quoteattr(name), quoteattr(infs[0] if infs else ""),
                         quoteattr("%s/cabs/%s/%s/%s.cab" % (base, product, section, name))))
        lines.append("  </%s>" % section)
    lines.append("</catalog>")
    return "\n".join(lines)


def pack(folder):
    files = sorted(os.path.relpath(os.path.join(root, f), folder) for root, _, names in os.walk(folder) for f in names)
    with tempfile.TemporaryDirectory() as tmp:
        cab = os.path.join(tmp, "out.cab")
        subprocess.run(["gcab", "-c", "-z", cab] + files, cwd=folder, check=True)
        return open(cab, "rb").read()


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=8085)
    parser.add_argument("--data", default=os.path.join(here, "products"))
    parser.add_argument("--reports", default=os.path.join(tempfile.gettempdir(), "stub-reports"))
    parser.add_argument("--chunk-delay", type=float, default=0)
    options = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", options.port), Handler)
    server.options = options
    print("listening on %d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()

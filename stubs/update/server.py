#!/usr/bin/env python3
"""Stand-in for the software update server, which cannot be had here.

Usage: python3 server.py PORT FOLDER    (listens on 127.0.0.1:PORT)

FOLDER holds the installers, each named with the version it installs, NAME-x.y.z.exe (for
example VelsaVexSetup-1.1.0.exe). A request ?Type=softwareupdate&CurrentVersion=x.y.z (any path,
GET or POST) is answered "UpdateVersion=x.y.z&URL=..." for the newest installer when it is newer
than CurrentVersion, "not available" when none is, and "error type" for any other Type. The
installers are served at /files/NAME.
"""
import os
import re
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, quote, unquote, urlparse

VERSIONED = re.compile(r'-(\d+)\.(\d+)\.(\d+)\.exe$', re.IGNORECASE)


def newest(folder):
    found = [(tuple(int(n) for n in m.groups()), name)
             for name in os.listdir(folder) for m in [VERSIONED.search(name)] if m]
    return max(found) if found else None


def version(text):
    return tuple(int(n) for n in text.split('.'))


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def answer(self, code, body, kind='text/plain'):
        self.send_response(code)
        self.send_header('Content-Type', kind)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        url = urlparse(self.path)
        if url.path.startswith('/files/'):
            path = os.path.join(self.server.folder, os.path.basename(unquote(url.path)))
            if os.path.isfile(path):
                with open(path, 'rb') as f:
                    return self.answer(200, f.read(), 'application/octet-stream')
            return self.answer(404, b'not found')
        query = parse_qs(url.query)
        if query.get('Type', [''])[0] != 'softwareupdate':
            return self.answer(200, b'error type')
        try:
            current = version(query.get('CurrentVersion', [''])[0])
        except ValueError:
            current = (0, 0, 0)
        latest = newest(self.server.folder)
        if latest is None or latest[0] <= current:
            return self.answer(200, b'not available')
        host = '127.0.0.1:%d' % self.server.server_address[1]
        text = 'UpdateVersion=%s&URL=http://%s/files/%s' % ('.'.join(map(str, latest[0])), host, quote(latest[1]))
        self.answer(200, text.encode())

    def do_POST(self):
        self.rfile.read(int(self.headers.get('Content-Length', 0)))
        self.do_GET()


if __name__ == '__main__':
    server = ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler)
    server.folder = sys.argv[2]
    print('update server stand-in on 127.0.0.1:%s serving %s' % (sys.argv[1], sys.argv[2]), flush=True)
    server.serve_forever()

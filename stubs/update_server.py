# Stand-in for the update server (not the real one): serves a folder on 127.0.0.1 and refuses every copy's licence at version.txt.
"""Usage: python3 stubs/update_server.py FOLDER [PORT]

The root answers 200, version.txt always answers 401 (the licence is judged on the real server,
and this stand-in refuses every copy), every other path is served from FOLDER (404 when missing).
"""
import functools
import http.server
import sys


class Handler(http.server.SimpleHTTPRequestHandler):
    def do_GET(self):
        path = self.path.split("?")[0]
        if path == "/":
            self.send_response(200)
            self.send_header("Content-Length", "2")
            self.end_headers()
            self.wfile.write(b"OK")
        elif path == "/version.txt":
            self.send_error(401)
        else:
            super().do_GET()

    def list_directory(self, path):
        self.send_error(404)


if __name__ == "__main__":
    folder = sys.argv[1] if len(sys.argv) > 1 else "."
    port = int(sys.argv[2]) if len(sys.argv) > 2 else 8085
    handler = functools.partial(Handler, directory=folder)
    http.server.ThreadingHTTPServer(("127.0.0.1", port), handler).serve_forever()

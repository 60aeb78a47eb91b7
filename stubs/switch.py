#!/usr/bin/env python3
"""Stand-in for a managed network switch reachable by telnet. It is not a switch: it plays one for
NeSCUS's backup and restore jobs.

It listens on 127.0.0.1 port 23, asks for a user name and a password (a wrong one closes the
connection), shows a '>' prompt, goes with 'enable' and the enable password to a '#' prompt, and
copies its running configuration (the file named on the command line) to or from a TFTP server
with Debian's tftp client:

    copy running-config tftp://SERVER/FILE    tftp SERVER -c put CONFIGFILE FILE
    copy tftp://SERVER/FILE running-config    tftp SERVER -c get FILE, then it becomes CONFIGFILE

Usage: switch.py CONFIGFILE USER LOGINPASSWORD ENABLEPASSWORD
"""
import os
import re
import shutil
import socketserver
import subprocess
import sys
import tempfile

CONFIG_FILE, USER, LOGIN_PASSWORD, ENABLE_PASSWORD = sys.argv[1:5]
BACKUP = re.compile(r"^copy running-config tftp://([^/\s]+)/(\S+)$")
RESTORE = re.compile(r"^copy tftp://([^/\s]+)/(\S+) running-config$")


def tftp(server, command, *files):
    """Runs Debian's tftp client; it exits 0 on most errors, so any output counts as a failure."""
    done = subprocess.run(["tftp", "-m", "binary", server, "-c", command, *files],
                          capture_output=True, text=True, timeout=60)
    output = (done.stdout + done.stderr).strip()
    return done.returncode == 0 and not output, output


class Session(socketserver.StreamRequestHandler):
    def say(self, text):
        self.wfile.write(text.encode("ascii"))

    def ask(self, prompt):
        self.say("\r\n" + prompt)
        line = self.rfile.readline()
        if not line:
            raise EOFError()
        return line.decode("ascii", "replace").strip()

    def handle(self):
        try:
            if self.ask("User Name:") != USER or self.ask("Password:") != LOGIN_PASSWORD:
                self.say("\r\nLogin failed\r\n")
                return
            prompt = "switch>"
            while True:
                line = self.ask(prompt)
                if line == "exit":
                    return
                if line == "enable":
                    if self.ask("Password:") == ENABLE_PASSWORD:
                        prompt = "switch#"
                    else:
                        self.say("\r\nAccess denied")
                elif prompt == "switch#" and BACKUP.match(line):
                    server, name = BACKUP.match(line).groups()
                    self.report(*tftp(server, "put", CONFIG_FILE, name))
                elif prompt == "switch#" and RESTORE.match(line):
                    server, name = RESTORE.match(line).groups()
                    self.report(*self.restore(server, name))
                elif line:
                    self.say("\r\n% Unknown command")
        except (EOFError, ConnectionError):
            pass

    def restore(self, server, name):
        handle, received = tempfile.mkstemp(dir=os.path.dirname(os.path.abspath(CONFIG_FILE)))
        os.close(handle)
        try:
            ok, output = tftp(server, "get", name, received)
            if ok:
                shutil.copyfile(received, CONFIG_FILE)
            return ok, output
        finally:
            os.remove(received)

    def report(self, ok, output):
        self.say("\r\nCopy completed." if ok else "\r\nCopy failed: " + output)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    with Server(("127.0.0.1", 23), Session) as server:
        server.serve_forever()

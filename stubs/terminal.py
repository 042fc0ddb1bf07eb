#!/usr/bin/python3
"""Stand-in for the Talrivo IP+ field terminal, a device these machines lack.

A plain stand-in, not the device's firmware: it lets UpgraderPlus run its jobs on this machine.
It serves, on one host address (127.0.0.1 unless --host says otherwise):
  - ZING on TCP 1827: one request a connection (two zero bytes, big-endian command, optional
    parameter), one reply (command + 0x1000 in bytes 0-3, four more bytes, then the data);
  - FTP on port 21 through pyftpdlib (user "dslp"), rooted at the flash folder;
  - Telnet on port 23: a login, then the "->" shell commands the PIC upgrade sends.
Every answer is computed from the flash folder (the terminal's /tffs0/...) and from what the
program sends. RESET_CMD and "pic_driver_reflash 1" restart it: it refuses connections for
--reset-seconds, then boots the image that /tffs0/exec.txt names (BOOTROM mode when none).

Run as root (ports 21 and 23): /usr/bin/python3 stubs/terminal.py --flash DIR
"""
import argparse
import os
import re
import socket
import struct
import threading
import time

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

USERNAME = "dslp"
FTP_PASSWORD = "YOUR_TERMINAL_PASSWORD"          # TalrivoPlatform.PASSWORD
TELNET_PASSWORD = "TELNET_PASSWORD_PLACEHOLDER"  # what UpgradableTalrivoPIC sends
POINTER_FILE = "/tffs0/exec.txt"
IMAGE_PREFIX = "thip2_"

VERSION_CMD, RESET_CMD, CHKDSK_CMD, HALT_GPRS_STACK = 0x04, 0x0D, 0x18, 0x19
PIC_REL_INFO, WLAN_VERSION_REQ = 0x81, 0x041A
OK, FAILED = "value = 0 = 0x0", "value = -1 = 0xffffffff"


class Terminal:
    def __init__(self, args):
        self.flash = os.path.abspath(args.flash)
        self.host = args.host
        self.battery = args.battery
        self.boot_level = args.boot_level
        self.reset_seconds = args.reset_seconds
        self.delete_seconds = args.delete_seconds
        self.pic_version = [int(n) for n in args.pic.split(".")]
        self.running = None
        self.session = None
        self.lock = threading.Lock()
        self.listeners = []

    # ---- flash and boot ----
    def local(self, path):
        return os.path.join(self.flash, path.lstrip("/"))

    def boot(self):
        """Boots what the pointer file names; no such image leaves the terminal in BOOTROM mode."""
        try:
            with open(self.local(POINTER_FILE)) as f:
                image = f.read().strip()
        except OSError:
            image = ""
        self.running = image if image and os.path.isfile(self.local(image)) else None
        print("boot:", self.running or "BOOTROM", flush=True)

    def restart(self):
        with self.lock:
            for listener in self.listeners:
                listener.shutdown(socket.SHUT_RDWR)  # wakes the accept loop, which then returns
                listener.close()
            self.listeners = []
            if self.session:
                self.session.close()
        print("restarting", flush=True)
        threading.Timer(self.reset_seconds, self.start).start()

    def start(self):
        self.boot()
        with self.lock:
            self.listeners = [self.listen(1827, self.serve_zing), self.listen(23, self.serve_telnet)]

    def listen(self, port, handler):
        server = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
        server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
        server.bind((self.host, port))
        server.listen(5)

        def accept_loop():
            while True:
                try:
                    conn, _ = server.accept()
                except OSError:
                    return  # listener closed by a restart
                threading.Thread(target=handler, args=(conn,), daemon=True).start()

        threading.Thread(target=accept_loop, daemon=True).start()
        return server

    # ---- ZING ----
    def release_text(self):
        level = "NewSauce%d" % self.boot_level
        if self.running is None:
            return "BOOTROM " + level
        name = os.path.basename(self.running)
        stem = os.path.splitext(name[len(IMAGE_PREFIX):] if name.startswith(IMAGE_PREFIX) else name)[0]
        version = ".".join(re.findall(r"\d+", stem))
        built = time.strftime("%b %d %Y", time.localtime(os.path.getmtime(self.local(self.running))))
        return "Wave%s - %s (Talrivo IP+ Operational), %s" % (version, built, level)

    def serve_zing(self, conn):
        with conn:
            request = conn.recv(255)
            if len(request) < 4:
                return
            command = struct.unpack(">H", request[2:4])[0]
            print("ZING command 0x%04X" % command, flush=True)
            # A device takes a moment to answer or to restart. Under Mono, a reply or a restart that
            # ends the connection while the program's connect callback still runs leaves its socket
            # reporting "connected" after it is closed, and the program's next connect is then skipped.
            time.sleep(0.1)
            if command == RESET_CMD:
                self.restart()
                return
            data = b""
            if command == VERSION_CMD:
                data = self.release_text().encode("ascii") + b"\0"
            elif command == PIC_REL_INFO:
                data = struct.pack(">5i", 0, *self.pic_version)
            elif command == WLAN_VERSION_REQ:
                data = struct.pack(">i", 0)
            reply = struct.pack(">II", command + 0x1000, 0) + data
            conn.sendall(reply[:255])
            conn.settimeout(10)
            try:
                while conn.recv(255):  # the program closes the connection once it has read
                    pass
            except OSError:
                pass

    # ---- Telnet ----
    def serve_telnet(self, conn):
        with self.lock:
            if self.session is not None:
                conn.sendall(b"Sorry, session limit reached.\r\n")
                conn.close()
                return
            self.session = conn
        try:
            self.telnet_session(conn, conn.makefile("rb"))
        except (OSError, ValueError):
            pass
        finally:
            with self.lock:
                if self.session is conn:
                    self.session = None
            conn.close()

    def telnet_session(self, conn, reader):
        def ask(prompt):
            conn.sendall(prompt.encode("ascii"))
            line = reader.readline()
            if not line:
                raise OSError("closed")
            return line.decode("ascii", "replace").strip()

        conn.sendall(b"\r\nTalrivo IP+ terminal\r\n")
        while not (ask("Username:") == USERNAME and ask("Password:") == TELNET_PASSWORD):
            conn.sendall(b"Login incorrect\r\n")
        cwd = ["/"]
        line = ask("\r\n-> ")
        while True:
            output, reflash = [], False
            for command in line.split(";"):
                command = command.strip()
                if command.startswith("pic_driver_reflash"):
                    reflash = True
                if command:
                    output.extend(self.shell(command, cwd))
            if reflash:
                conn.sendall(("\r\n".join(output) + "\r\n").encode("ascii"))
                time.sleep(1)
                self.restart()
                return
            line = ask("\r\n".join(output) + "\r\n-> ")

    def shell(self, command, cwd):
        """Runs one shell command; returns its output lines, ending in the shell's value line."""
        name, _, rest = command.partition(" ")
        printf = re.match(r'printf\s+"(.*)"\s*>\s*"?([^"\s]+)"?$', command)
        args = re.findall(r'"([^"]*)"|([^\s,"]+)', rest)
        args = [quoted or plain for quoted, plain in args]

        def path(arg):
            return self.local(os.path.normpath(os.path.join(cwd[0], arg)))

        try:
            if printf:
                text = printf.group(1)
                with open(path(printf.group(2)), "w") as f:
                    f.write(text)
                return ["value = %d = 0x%x" % (len(text), len(text))]
            if name == "cd":
                if not os.path.isdir(path(args[0])):
                    return [FAILED]
                cwd[0] = os.path.normpath(os.path.join(cwd[0], args[0]))
                return [OK]
            if name == "copy" and len(args) == 1:
                with open(path(args[0])) as f:
                    return [f.read(), OK]
            if name == "copy" and len(args) == 2:
                with open(path(args[0]), "rb") as src, open(path(args[1]), "wb") as dst:
                    dst.write(src.read())
                return [OK]
            if name == "mv" and len(args) == 2:
                os.replace(path(args[0]), path(args[1]))
                return [OK]
            if name == "rm" and len(args) == 1:
                os.remove(path(args[0]))
                return [OK]
            if name == "pic_data_show":
                return ["PIC version  : %s" % ".".join(map(str, self.pic_version)),
                        "BATT_PRESENT=%d" % (1 if self.battery else 0), OK]
            if name == "pic_driver_reflash":
                with open(self.local("/tffs0/pic.s19")) as f:
                    s0 = f.readline().strip()
                text = bytes.fromhex(s0[8:-2]).decode("ascii", "replace")
                numbers = [int(n) for n in re.findall(r"\d+", text)][:4]
                self.pic_version = numbers + [0] * (4 - len(numbers))
                return ["PIC reflashed to %s" % ".".join(map(str, self.pic_version)), OK]
        except (OSError, IndexError, ValueError):
            return [FAILED]
        return ["undefined symbol: " + name, FAILED]

    # ---- FTP ----
    def serve_ftp(self):
        authorizer = DummyAuthorizer()
        authorizer.add_user(USERNAME, FTP_PASSWORD, self.flash, perm="elradfmwMT")

        def erase(handler, path):  # deleting a file erases its flash blocks, which takes a moment
            time.sleep(self.delete_seconds)
            return FTPHandler.ftp_DELE(handler, path)

        handler = type("TerminalFTPHandler", (FTPHandler,), {"authorizer": authorizer, "ftp_DELE": erase})
        server = FTPServer((self.host, 21), handler)
        server.serve_forever()


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--flash", required=True, help="folder that holds the terminal's tffs0/")
    parser.add_argument("--host", default="127.0.0.1")
    parser.add_argument("--battery", action="store_true", help="pic_data_show reports a battery")
    parser.add_argument("--boot-level", type=int, default=2, help="boot ROM level (NewSauce<N>)")
    parser.add_argument("--pic", default="1.0.4.0", help="the PIC version at start")
    parser.add_argument("--reset-seconds", type=float, default=3)
    parser.add_argument("--delete-seconds", type=float, default=0, help="how long an FTP delete takes")
    terminal = Terminal(parser.parse_args())
    terminal.start()
    terminal.serve_ftp()


if __name__ == "__main__":
    main()

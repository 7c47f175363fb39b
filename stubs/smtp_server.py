#!/usr/bin/python3
# STAND-IN for the club's outside mail server (smtp.gmail.com), which can't be reached here.
# Debian's aiosmtpd does the work: it listens with STARTTLS, checks the login against the
# user name and password given here, and stores each message it receives in a Maildir
# (MAILBOX/new/, one file a message). The certificate for localhost is made with openssl
# when missing and added to Mono's trust store (cert-sync --user) at every start, so that the
# site's SmtpClient trusts it.
#   /usr/bin/python3 smtp_server.py --port 587 --user U --password P --mailbox DIR --cert FILE.pem
import argparse
import os
import ssl
import subprocess
import threading

from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import AuthResult

parser = argparse.ArgumentParser()
parser.add_argument("--host", default="localhost")
parser.add_argument("--port", type=int, default=587)
parser.add_argument("--user", required=True)
parser.add_argument("--password", required=True)
parser.add_argument("--mailbox", required=True)
parser.add_argument("--cert", required=True, help="certificate and key of localhost, in one PEM file")
args = parser.parse_args()

if not os.path.exists(args.cert):
    os.makedirs(os.path.dirname(os.path.abspath(args.cert)), exist_ok=True)
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "3650",
                    "-subj", "/CN=localhost", "-addext", "subjectAltName=DNS:localhost",
                    "-keyout", args.cert, "-out", args.cert], check=True, capture_output=True)
# At every start, since another certificate for localhost may have taken its place. cert-sync
# drops a trusted certificate of the same subject after adding the new one: the second run
# adds it back.
for _ in range(2):
    subprocess.run(["cert-sync", "--user", args.cert], check=True, capture_output=True)

context = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
context.load_cert_chain(args.cert)
# Mono's TLS needs the older protocol versions and ciphers.
context.minimum_version = ssl.TLSVersion.TLSv1
context.set_ciphers("DEFAULT:@SECLEVEL=0")


def check_login(server, session, envelope, mechanism, auth_data):
    ok = (auth_data.login.decode() == args.user and auth_data.password.decode() == args.password)
    return AuthResult(success=ok)


controller = Controller(Mailbox(args.mailbox), hostname=args.host, port=args.port,
                        tls_context=context, require_starttls=True,
                        authenticator=check_login, auth_require_tls=True)
controller.start()
print("SMTP stand-in on %s:%d, mailbox %s" % (args.host, args.port, args.mailbox), flush=True)
threading.Event().wait()

# The FTP host that FtpClientHelper talks to (user and password as the code names them),
# on Debian's pyftpdlib. Usage: /usr/bin/python3 hosts/ftpserver.py <root folder> [port]
import os, sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import ThreadedFTPServer

root = os.path.abspath(sys.argv[1])
os.makedirs(root, exist_ok=True)
authorizer = DummyAuthorizer()
authorizer.add_user("ftpuser", "<FTP_PASSWORD>", root, perm="elradfmwMT")
handler = FTPHandler
handler.authorizer = authorizer
handler.passive_ports = range(60000, 60100)
ThreadedFTPServer(("127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 2121), handler).serve_forever()

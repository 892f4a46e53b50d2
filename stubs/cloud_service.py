#!/usr/bin/env python3
"""替身：代替云账户服务，只在本机回环地址上运行.

ServerApplyAccount 每次发一个新的服务器账户（新id和名称）；ServerRegister 记下注册（打印到标准输出）并答0.
应答为以“|”分隔的字段：消息类型|id或结果码|名称.
用法: python3 stubs/cloud_service.py [端口，默认8090]
"""
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

lock = threading.Lock()
accounts = []
registrations = {}


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        length = int(self.headers.get("Content-Length", 0))
        form = {k: v[0] for k, v in parse_qs(self.rfile.read(length).decode("utf-8"), keep_blank_values=True).items()}
        kind = form.get("SystemMessageType")
        with lock:
            if kind == "ServerApplyAccount":
                new_id = 1001 + len(accounts)
                accounts.append(new_id)
                answer = "ServerApplyAccountResult|%d|服务器%d" % (new_id, new_id)
            elif kind == "ServerRegister":
                registrations[form.get("id")] = (form.get("lanIP"), form.get("lanPort"))
                print("registered", form.get("id"), form.get("lanIP"), form.get("lanPort"), flush=True)
                answer = "ServerRegisterResult|0"
            else:
                answer = "Error|-1"
        body = answer.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.send_header("Connection", "close")
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8090
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()

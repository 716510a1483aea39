#!/usr/bin/env python3
"""Stand-ins for the servers ErpClient talks to, all on 127.0.0.1, started together:
  Erp server (bar counter): UDP 12788 discovery, TCP 55998 messages and update packages
  its nginx: HTTP 7511 and 7512, the placeholder pages of stubs/web/
  billing center: TCP 5188 (members by machine, deposit design, recharge; balances in memory)
  registration center: HTTP 8088 (mobile permission by place code, payment-log posts)
Every request is printed. The update folder is $ERP_UPDATE_DIR (default .stubs-run/update)."""
import json, os, socket, socketserver, struct, sys, threading, time
from functools import partial
from http.server import SimpleHTTPRequestHandler, BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

HOST = '127.0.0.1'
HERE = os.path.dirname(os.path.abspath(__file__))
UPDATE_DIR = os.environ.get('ERP_UPDATE_DIR') or os.path.join(HERE, '..', '.stubs-run', 'update')
MEMBERS = {'W016': {'type': '普通会员', 'seat': 'A16', 'payfrom': '1'},
           'W017': {'type': '白金会员', 'seat': 'A17', 'payfrom': '2'},
           'W020': {'type': '普通会员', 'seat': '', 'payfrom': ''}}
PLACES = {'100001': '1', '100002': '0'}  # place code -> mobile permission
balances = {}
lock = threading.Lock()


def log(*a):
    print(time.strftime('%H:%M:%S'), *a, flush=True)


def send_frame(sock, data):
    sock.sendall(struct.pack('<I', len(data)) + data)


def recv_exact(sock, n):
    buf = b''
    while len(buf) < n:
        part = sock.recv(n - len(buf))
        if not part:
            return None
        buf += part
    return buf


def recv_frame(sock):
    head = recv_exact(sock, 4)
    return None if head is None else recv_exact(sock, struct.unpack('<I', head)[0])


def dumps(obj):
    return json.dumps(obj, ensure_ascii=False, separators=(',', ':'))


class ErpServer(socketserver.BaseRequestHandler):
    """One framed UTF-16 message a connection: '110<version>' asks for the update package,
    anything else is a ClientSocketMsg message shown as the bar counter would show it."""
    def handle(self):
        data = recv_frame(self.request)
        if data is None:
            return
        text = data.decode('utf-16-le')
        if text.startswith('110'):
            return self.send_update(text[3:])
        msg = json.loads(text)
        log('[吧台] %s 来自 %s: %s' % (msg.get('MsgCode'), msg.get('MachineNum'), msg.get('Msg')))
        send_frame(self.request, 'OK'.encode('utf-16-le'))

    def send_update(self, version):
        os.makedirs(UPDATE_DIR, exist_ok=True)
        names = sorted(n for n in os.listdir(UPDATE_DIR)
                       if os.path.isfile(os.path.join(UPDATE_DIR, n)) and os.path.getsize(os.path.join(UPDATE_DIR, n)) > 0)
        log('[吧台] 升级请求 客户端版本=%s 升级包文件=%s' % (version, names))
        for name in names:
            with open(os.path.join(UPDATE_DIR, name), 'rb') as f:
                body = f.read()
            send_frame(self.request, dumps({'FileName': name, 'FileLenth': len(body)}).encode('utf-16-le'))
            for i in range(0, len(body), 65536):
                send_frame(self.request, body[i:i + 65536])
        send_frame(self.request, dumps({'FileName': '发送升级包完成' if names else '无升级包'}).encode('utf-16-le'))


class Discovery(socketserver.BaseRequestHandler):
    """Answers a discovery datagram with this server's address, to the sender's port 12789."""
    def handle(self):
        log('[吧台] 收到查找广播 来自 %s:%s' % self.client_address)
        time.sleep(0.3)  # the client binds its answer port just after it broadcasts
        self.request[1].sendto(HOST.encode(), (self.client_address[0], 12789))


def billing_answer(req):
    data = req.get('data') or {}
    if req.get('s') == '1':
        member = MEMBERS.get(data.get('computer'))
        if member is None:
            return {'result': '1', 'errormsg': '该机器没有上机会员'}
        return {'result': '0', 'data': member}
    account = data.get('userNo') or data.get('accountid')
    if req.get('s') == '8':
        return {'s': '8', 'm': req.get('m'), 'result': '0',
                'data': {'accountid': account, 'balance': '%.2f' % balances.get(account, 0.0),
                         'designs': [{'fee': '50', 'give': '5'}, {'fee': '100', 'give': '15'}]}}
    try:
        fee = float(data.get('total_fee'))
    except (TypeError, ValueError):
        return {'s': '7', 'm': req.get('m', '200'), 'result': '-1', 'errormsg': '充值金额无效'}
    if not account or fee <= 0:
        return {'s': '7', 'm': req.get('m', '200'), 'result': '-1', 'errormsg': '充值金额无效'}
    with lock:
        balances[account] = round(balances.get(account, 0.0) + fee, 2)
    log('[计费中心] 余额 %s' % dumps(balances))
    return {'s': '7', 'm': req.get('m', '200'), 'result': '0', 'response_code': data.get('out_trade_no', ''),
            'data': {'accountid': account, 'balance': '%.2f' % balances[account]}}


class BillingCenter(socketserver.BaseRequestHandler):
    """A long connection of framed UTF-8 JSON requests, each answered in turn."""
    def handle(self):
        while True:
            data = recv_frame(self.request)
            if data is None:
                return
            req = json.loads(data.decode('utf-8'))
            answer = billing_answer(req)
            log('[计费中心] 请求 %s 应答 %s' % (dumps(req), dumps(answer)))
            send_frame(self.request, dumps(answer).encode('utf-8'))


class RegCenter(BaseHTTPRequestHandler):
    def do_POST(self):
        url = urlparse(self.path)
        query = parse_qs(url.query)
        body = self.rfile.read(int(self.headers.get('Content-Length') or 0)).decode('utf-8', 'replace')
        if url.path == '/reg_center/regPlaceManage.do' and query.get('method') == ['getErpConfig']:
            place = (query.get('placeCode') or [''])[0]
            answer = {'success': True, 'result': {'data': PLACES[place]}} if place in PLACES else \
                     {'success': False, 'result': {'data': ''}, 'msg': '场所不存在'}
            log('[注册中心] 移动权限 placeCode=%s 应答 %s' % (place, dumps(answer)))
        elif url.path == '/paylog/write.do':
            log('[支付日志] %s' % dict((k, v[0]) for k, v in parse_qs(body).items()))
            answer = {'success': True}
        else:
            self.send_error(404)
            return
        out = dumps(answer).encode('utf-8')
        self.send_response(200)
        self.send_header('Content-Type', 'application/json; charset=utf-8')
        self.send_header('Content-Length', str(len(out)))
        self.end_headers()
        self.wfile.write(out)

    def log_message(self, *a):
        pass


class Quiet(SimpleHTTPRequestHandler):
    def log_message(self, fmt, *a):
        log('[nginx:%s] %s' % (self.server.server_address[1], fmt % a))


def serve(server):
    threading.Thread(target=server.serve_forever, daemon=True).start()


def main():
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    ThreadingHTTPServer.allow_reuse_address = True
    serve(socketserver.ThreadingUDPServer((HOST, 12788), Discovery))
    serve(socketserver.ThreadingTCPServer((HOST, 55998), ErpServer))
    for port in (7511, 7512):
        serve(ThreadingHTTPServer((HOST, port), partial(Quiet, directory=os.path.join(HERE, 'web'))))
    serve(socketserver.ThreadingTCPServer((HOST, 5188), BillingCenter))
    serve(ThreadingHTTPServer((HOST, 8088), RegCenter))
    log('stand-in servers ready (update folder %s)' % os.path.abspath(UPDATE_DIR))
    try:
        while True:
            time.sleep(3600)
    except KeyboardInterrupt:
        pass


if __name__ == '__main__':
    main()

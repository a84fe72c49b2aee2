#!/usr/bin/env python3
# Stand-in for the third-party appointment platform that ZYHISBLLComm.WebServiceForSelriNex calls.
# It is not the platform: accounts, hospitals and doctors' schedules come from platform_data.json
# beside it (a schedule's date is given as days ahead of today); bookings are kept in memory only.
# Protocol: POST /<method> with a JSON object of the method's named arguments; the answer is a JSON
# object, {"error": "<reason>"} when the call is refused (unknown license or schedule).
# Run: python3 stubs/platform_stub.py [--port 8091]   (listens on 127.0.0.1)
import argparse
import datetime
import itertools
import json
import os
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'platform_data.json'), encoding='utf-8') as f:
    DATA = json.load(f)
LICENSES = {}  # license -> account
BOOKINGS = []  # appointments in booking order
IDS = itertools.count(1)
STAMP = datetime.datetime.now().strftime('%Y%m%d%H%M%S')  # appointment ids stay unique across restarts


class Refused(Exception):
    pass


def same(value, wanted):
    """An empty condition matches everything."""
    return not wanted or value == wanted


def account_of(req):
    account = LICENSES.get(req.get('license') or '')
    if account is None:
        raise Refused('授权无效')
    return account


def schedules(jgdm):
    today = datetime.date.today()
    return [dict(s, date=str(today + datetime.timedelta(days=s['days']))) for s in DATA['schedules'] if s['jgdm'] == jgdm]


def listing(found):
    return {'count': len(found), 'infoList': found}


def GetLicense(req):
    for account in DATA['accounts']:
        if all(account[k] == req.get(k) for k in ('jgdm', 'zhlx', 'zhm', 'mm')):
            license = uuid.uuid4().hex
            LICENSES[license] = account
            return {'license': license}
    return {'license': '', 'message': '账号或密码错误'}


def getHosinfo(req):
    account_of(req)
    if req.get('jgdm') not in DATA['hospitals']:
        raise Refused('机构不存在')
    return DATA['hospitals'][req['jgdm']]


def GetDocInfoAndSchedulingInfo(req):
    account_of(req)
    date, _, time = (req.get('paramSched') or '').partition(',')
    doctors = {}
    for s in schedules(req.get('jgdm')):
        if (same(s['yydm'], req.get('yydm')) and same(s['deptId'], req.get('zkdm')) and same(s['docName'], req.get('ysxm'))
                and same(s['sfyy'], req.get('sfyy')) and same(s['date'], date) and (not time or s['startTime'] <= time < s['endTime'])):
            doctors.setdefault(s['userSysId'], s)
    return {'infoList': list(doctors.values())}


def book(req, person):
    account = account_of(req)
    found = [s for s in schedules(req.get('jgdm')) if s['pbid'] == req.get('pbid') and s['sfyy'] == '1']
    if not found:
        raise Refused('排班不存在或不可预约')
    s = found[0]
    booking = dict(person, appointmentId=STAMP + str(next(IDS)), jgdm=s['jgdm'], yydm=s['yydm'], pbid=s['pbid'],
                   docId=s['userSysId'], deptId=s['deptId'], appointmentDate=s['date'], startTime=s['startTime'],
                   endTime=s['endTime'], appointmentSource=DATA['appointmentSource'], stat='0', bookedBy=account['zhm'])
    BOOKINGS.append(booking)
    return listing([booking])


def Appointment(req):
    return book(req, account_of(req)['person'])


def AppointmentNotOwer(req):
    return book(req, {'appointerName': req.get('xm'), 'sex': req.get('xb'), 'birthday': req.get('csrq'),
                      'cardType': req.get('klx'), 'cardNo': req.get('kh'), 'certificateType': req.get('zjlx'),
                      'certificateNo': req.get('zjhm'), 'tel': req.get('lxdh'), 'phone': req.get('sjhm')})


def in_range(req):
    return [b for b in BOOKINGS if b['jgdm'] == req.get('jgdm') and b['stat'] == str(req.get('stat'))
            and (req.get('bespsdt') or '') <= b['appointmentDate'] <= (req.get('bespedt') or '9999')]


def getBespOrderHis(req):
    account_of(req)
    return listing(in_range(req))


def GetAppointmentInfoOwer(req):
    account = account_of(req)
    return listing([b for b in in_range(req) if b['bookedBy'] == account['zhm'] and same(b['yydm'], req.get('yydm'))])


def GetAppointmentInfoNotOwer(req):
    account_of(req)
    return listing([b for b in BOOKINGS if b['jgdm'] == req.get('jgdm') and same(b['yydm'], req.get('yydm'))
                    and same(b['appointerName'], req.get('xm')) and same(b['certificateNo'], req.get('sfz'))
                    and same(b.get('cardNo'), req.get('kh'))])


METHODS = {m.__name__: m for m in (GetLicense, getHosinfo, GetDocInfoAndSchedulingInfo, Appointment, AppointmentNotOwer,
                                   getBespOrderHis, GetAppointmentInfoOwer, GetAppointmentInfoNotOwer)}


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'  # answers "Expect: 100-continue" at once

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get('Content-Length') or 0))
        method = METHODS.get(self.path.strip('/'))
        if method is None:
            return self.answer(404, {'error': '未知方法'})
        try:
            self.answer(200, method(json.loads(body or b'{}')))
        except Refused as e:
            self.answer(200, {'error': str(e)})

    def answer(self, code, obj):
        data = json.dumps(obj, ensure_ascii=False).encode('utf-8')
        self.send_response(code)
        self.send_header('Content-Type', 'application/json; charset=utf-8')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, *args):
        pass


if __name__ == '__main__':
    parser = argparse.ArgumentParser(description='appointment platform stand-in')
    parser.add_argument('--port', type=int, default=8091)
    ThreadingHTTPServer(('127.0.0.1', parser.parse_args().port), Handler).serve_forever()

#!/usr/bin/env python3
# Stand-in for the regional platform's ESB message service, which
# WebServiceIntercommection.ExecHIPMessageServer posts HL7 v3 queries to. It is not the real service:
# it checks the username/password headers against esb_data.json, looks the queried patient, provider
# or organization up in that file and answers an HL7 v3 acknowledgement (AA with the record, or AE
# with the reason).
# Run: python3 stubs/esb_stub.py [--port 8090]   (listens on 127.0.0.1; POST {"action":…,"message":…})
import argparse
import json
import os
import time
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'esb_data.json'), encoding='utf-8') as f:
    DATA = json.load(f)

# action: (reply interaction, data list, label, query parameters in order (element, attribute or None for its text),
#          record template)
ACTIONS = {
    'PatientRegistryFindCandidatesQuery': (
        'PRPA_IN201306UV02', 'patients', '患者', [('livingSubjectId', 'extension')],
        '<subject typeCode="SUBJ"><registrationEvent classCode="REG" moodCode="EVN"><subject1 typeCode="SBJ">'
        '<patient classCode="PAT"><id root="2.16.156.10011.0.2.2" extension="{id}"/><patientPerson>'
        '<id root="2.16.156.10011.1.3" extension="{idCard}"/><name>{name}</name><telecom value="{phone}"/>'
        '<administrativeGenderCode code="{gender}"/><birthTime value="{birthDate}"/></patientPerson></patient>'
        '</subject1></registrationEvent></subject>'),
    'ProviderDetailsQuery': (
        'PRPM_IN306011UV01', 'providers', '人员', [('providerID', 'extension'), ('providerName', None)],
        '<subject typeCode="SUBJ"><healthCareProvider classCode="PROV"><id root="2.16.156.10011.1.4" extension="{id}"/>'
        '<code displayName="{title}"/><healthCarePrincipalPerson><name>{name}</name>'
        '<administrativeGenderCode code="{gender}"/><birthTime value="{birthDate}"/></healthCarePrincipalPerson>'
        '<issuingOrganization><id root="2.16.156.10011.1.26" extension="{org}"/></issuingOrganization>'
        '</healthCareProvider></subject>'),
    'OrganizationDetailQuery': (
        'PRPM_IN406110UV01', 'organizations', '机构', [('organizationID', 'extension'), ('organizationName', None)],
        '<subject typeCode="SUBJ"><organization classCode="ORG"><id root="2.16.156.10011.1.26" extension="{id}"/>'
        '<name>{name}</name><statusCode code="active"/><asOrganizationPartOf><wholeOrganization><name>{parent}</name>'
        '</wholeOrganization></asOrganizationPartOf></organization></subject>'),
}


def find(node, key):
    """The first value under key in the message (Json.NET's form of the XML), searched depth first."""
    if isinstance(node, dict):
        if key in node:
            return node[key]
        node = list(node.values())
    for child in node if isinstance(node, list) else []:
        found = find(child, key)
        if found is not None:
            return found
    return None


def value(node, attribute=None):
    """An element's attribute, or its text; "" when absent."""
    if isinstance(node, dict):
        node = node.get('@' + attribute) if attribute else node.get('#text')
    return node.strip() if isinstance(node, str) else ''


def x(text):
    return escape(str(text), {'"': '&quot;'})


def reply(interaction, message, code, detail, body=''):
    return ('<{0} ITSVersion="XML_1.0"><id root="2.16.156.10011.0" extension="{1}"/><creationTime value="{2}"/>'
            '<interactionId root="2.16.840.1.113883.1.6" extension="{0}"/><processingCode code="P"/>'
            '<processingModeCode code="T"/><acceptAckCode code="NE"/>'
            '<receiver typeCode="RCV"><device classCode="DEV" determinerCode="INSTANCE"><id extension="{3}"/></device></receiver>'
            '<sender typeCode="SND"><device classCode="DEV" determinerCode="INSTANCE"><id extension="{4}"/></device></sender>'
            '<acknowledgement typeCode="{5}"><targetMessage><id extension="{6}"/></targetMessage>'
            '<acknowledgementDetail><text>{7}</text></acknowledgementDetail></acknowledgement>'
            '<controlActProcess classCode="CACT" moodCode="EVN">{8}</controlActProcess></{0}>').format(
        interaction, uuid.uuid4(), time.strftime('%Y%m%d%H%M%S'),
        x(value(find(find(message, 'sender'), 'id'), 'extension')),
        x(value(find(find(message, 'receiver'), 'id'), 'extension')),
        code, x(value(find(message, 'id'), 'extension')), x(detail), body)


def answer(action, message, username, password):
    if not username or DATA['accounts'].get(username) != password:
        return reply('MCCI_IN000002UV01', message, 'AE', 'ESB用户名或密码错误')
    if action not in ACTIONS:
        return reply('MCCI_IN000002UV01', message, 'AE', '不支持的服务：' + action)
    interaction, records, label, parameters, template = ACTIONS[action]
    for element, attribute in parameters:
        key = value(find(find(message, element), 'value'), attribute)
        if key:
            for record in DATA[records]:
                if record['id' if attribute else 'name'] == key:
                    return reply(interaction, message, 'AA', '查询成功',
                                 template.format(**{k: x(v) for k, v in record.items()}))
            return reply(interaction, message, 'AE', '未找到%s：%s' % (label, key))
    return reply(interaction, message, 'AE', '查询条件为空')


class Handler(BaseHTTPRequestHandler):
    # HTTP/1.1 keep-alive: Mono's HttpWebRequest only frees its connection (two per host) when a kept-alive
    # answer has been read to the end; an HTTP/1.0 answer holds it until the response is closed.
    protocol_version = 'HTTP/1.1'

    def do_POST(self):
        request = json.loads(self.rfile.read(int(self.headers.get('Content-Length', 0))).decode('utf-8'))
        data = answer(request.get('action', ''), request.get('message'),
                      self.headers.get('username'), self.headers.get('password')).encode('utf-8')
        self.send_response(200)
        self.send_header('Content-Type', 'text/xml; charset=utf-8')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == '__main__':
    parser = argparse.ArgumentParser()
    parser.add_argument('--port', type=int, default=8090)
    ThreadingHTTPServer(('127.0.0.1', parser.parse_args().port), Handler).serve_forever()

#!/usr/bin/env python3
"""Stand-in for the registration web service (SOAP 1.1, RPC/encoded), which cannot be had here.

Usage: python3 server.py PORT    (listens on 127.0.0.1:PORT, any path)

- registrationConfig: status OK, with the age groups and secret questions of config.json.
- registerProductOwner: the registration code is the toy's proof of purchase, checked by a
  licence server; this stand-in always refuses it (code.invalid.error).
- makeBestFriends: OK for a request naming the owner, the password, the friend and the friend's
  hash, and keeps the pair; the same pair again answers user.existing.relation.
"""
import json
import os
import sys
import threading
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

SOAP_ENV = 'http://schemas.xmlsoap.org/soap/envelope/'
RESPONSE_NS = 'http://203.0.113.10:8080/registration-test/services/RegistrationService'
TYPES_NS = 'http://ws.user.service.example'

CONFIG = json.load(open(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'config.json')))
friends = set()
friends_lock = threading.Lock()


def local(tag):
    return tag.rsplit('}', 1)[-1]


def read_call(body):
    """The called operation and its request's fields, following href references."""
    by_id = {e.get('id'): e for e in body.iter() if e.get('id')}
    call = next(iter(body))
    fields = {}
    for arg in call:
        if arg.get('href'):
            arg = by_id[arg.get('href')[1:]]
        for field in arg:
            if field.get('href'):
                field = by_id[field.get('href')[1:]]
            fields[local(field.tag)] = (field.text or '').strip()
    return local(call.tag), fields


def value(name, xsd_type, text):
    return '<%s xsi:type="xsd:%s">%s</%s>' % (name, xsd_type, escape(str(text)), name)


def array(name, item_type, items):
    return '<%s xsi:type="soapenc:Array" soapenc:arrayType="%s[%d]">%s</%s>' % (
        name, item_type, len(items), ''.join(items), name)


def response(operation, result_type, status, messages, extra=''):
    result = (extra + array('messages', 'xsd:string', [value('item', 'string', m) for m in messages])
              + value('status', 'string', status))
    return ('<?xml version="1.0" encoding="utf-8"?>'
            '<soap:Envelope xmlns:soap="%s" xmlns:soapenc="http://schemas.xmlsoap.org/soap/encoding/"'
            ' xmlns:xsd="http://www.w3.org/2001/XMLSchema" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance"'
            ' xmlns:types="%s"><soap:Body soap:encodingStyle="http://schemas.xmlsoap.org/soap/encoding/">'
            '<tns:%sResponse xmlns:tns="%s"><%sReturn xsi:type="types:%s">%s</%sReturn></tns:%sResponse>'
            '</soap:Body></soap:Envelope>') % (SOAP_ENV, TYPES_NS, operation, RESPONSE_NS, operation,
                                               result_type, result, operation, operation)


def registration_config(fields):
    ages = ['<item xsi:type="types:AgeGroup">%s%s</item>' % (value('id', 'int', a['id']), value('name', 'string', a['name']))
            for a in CONFIG['ageGroups']]
    questions = ['<item xsi:type="types:SecretQuestion">%s%s</item>' % (
        value('id', 'int', q['id']), value('question', 'string', q['question'])) for q in CONFIG['secretQuestions']]
    extra = array('ageGroups', 'types:AgeGroup', ages) + array('secretQuestions', 'types:SecretQuestion', questions)
    return response('registrationConfig', 'RegistrationConfigResponse', 'OK', [], extra)


def register_product_owner(fields):
    return response('registerProductOwner', 'RegisterProductOwnerResponse', 'ERROR', ['code.invalid.error'])


def make_best_friends(fields):
    needed = ('ownerScreenName', 'ownerPassword', 'friendScreenName', 'friendHashedRegistrationCode')
    if not all(fields.get(n) for n in needed):
        return response('makeBestFriends', 'MakeBestFriendsResponse', 'ERROR', ['unexpected.error'])
    pair = (fields['ownerScreenName'].lower(), fields['friendScreenName'].lower())
    with friends_lock:
        if pair in friends:
            return response('makeBestFriends', 'MakeBestFriendsResponse', 'ERROR', ['user.existing.relation'])
        friends.add(pair)
    return response('makeBestFriends', 'MakeBestFriendsResponse', 'OK', [])


OPERATIONS = {'registrationConfig': registration_config, 'registerProductOwner': register_product_owner,
              'makeBestFriends': make_best_friends}


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def do_POST(self):
        data = self.rfile.read(int(self.headers.get('Content-Length', 0)))
        try:
            operation, fields = read_call(ET.fromstring(data).find('{%s}Body' % SOAP_ENV))
            answer, code = OPERATIONS[operation](fields).encode('utf-8'), 200
        except (ET.ParseError, KeyError, StopIteration, TypeError, AttributeError) as error:
            answer, code = ('<?xml version="1.0"?><soap:Envelope xmlns:soap="%s"><soap:Body><soap:Fault>'
                            '<faultcode>soap:Client</faultcode><faultstring>%s</faultstring></soap:Fault>'
                            '</soap:Body></soap:Envelope>' % (SOAP_ENV, escape(repr(error)))).encode('utf-8'), 500
        self.send_response(code)
        self.send_header('Content-Type', 'text/xml; charset=utf-8')
        self.send_header('Content-Length', str(len(answer)))
        self.end_headers()
        self.wfile.write(answer)


if __name__ == '__main__':
    server = ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler)
    print('registration service stand-in on 127.0.0.1:%s' % sys.argv[1], flush=True)
    server.serve_forever()

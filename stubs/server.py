#!/usr/bin/env python3
"""Заглушка (stand-in): сервер обновлений www.tornero.example.

Отдаёт файлы каталога FOLDER по HTTP на 127.0.0.1:PORT (PORT 0 - любой свободный порт;
выбранный порт печатается первой строкой). Программа обращается к серверу через
http_proxy=http://127.0.0.1:PORT, поэтому запрос приходит как GET http://www.tornero.example/<путь>:
в ответ отдаётся файл FOLDER/<путь>.

Usage: server.py PORT FOLDER
"""
import functools
import http.server
import sys
import urllib.parse


class Handler(http.server.SimpleHTTPRequestHandler):
    def translate_path(self, path):
        return super().translate_path(urllib.parse.urlsplit(path).path)


server = http.server.ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])),
                                         functools.partial(Handler, directory=sys.argv[2]))
print(server.server_address[1], flush=True)
server.serve_forever()

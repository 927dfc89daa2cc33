#!/usr/bin/env python3
"""Заглушка (stand-in): содержимое сервера обновлений www.tornero.example.

Делает из шаблона списка обновлений (BUILDS/UpdateList.xml) и каталога каждой сборки
(BUILDS/<версия>/Program/..., BUILDS/<версия>/User/...) то, что выкладывается на сервер:
OUT/downloads/Updater/UpdateInfo.xml, OUT/downloads/Updater/UpdateList.xml.gz и архивы
компонентов (gzip) в OUT/downloads/<Location сборки>/. Список компонентов каждой сборки
(имена, MD5, размеры) составляется по её каталогу; атрибуты компонента из шаблона
(например, CmdAfterAddition) сохраняются. LatestVersion продукта переходит в UpdateInfo.xml.

Usage: make-updates.py BUILDS OUT
"""
import gzip
import hashlib
import os
import sys
import xml.etree.ElementTree as ET

HOST = 'http://www.tornero.example/downloads/'


def md5(data):
    return hashlib.md5(data).hexdigest().upper()


def write(path, data):
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, 'wb') as f:
        f.write(data)


builds, out = sys.argv[1], os.path.join(sys.argv[2], 'downloads')
tree = ET.parse(os.path.join(builds, 'UpdateList.xml'))
product = tree.getroot().find('Product')
latest = product.attrib.pop('LatestVersion')
for assembly in product.findall('Assembly'):
    components = assembly.find('ComponentList')
    if components is None:
        components = ET.SubElement(assembly, 'ComponentList')
    template = {c.get('Name'): c.attrib for c in components}
    components.clear()
    folder = os.path.join(builds, assembly.get('Version'))
    for top, dirs, files in os.walk(folder):
        dirs.sort()
        relative = os.path.relpath(top, folder).replace('/', '\\')
        if relative != '.':
            ET.SubElement(components, 'Component', Name=relative + '\\')
        for name in sorted(files):
            with open(os.path.join(top, name), 'rb') as f:
                data = f.read()
            packed = gzip.compress(data, mtime=0)
            name = relative + '\\' + name
            write(os.path.join(out, assembly.get('Location'), name.replace('\\', '/') + '.gz'), packed)
            attributes = dict(template.get(name, {}), Name=name, ArchiveName=name + '.gz', Hash=md5(data),
                              ArchiveHash=md5(packed), Size=str(len(data)))
            ET.SubElement(components, 'Component', attributes)

ET.indent(tree)
updates = ET.tostring(tree.getroot(), encoding='utf-8', xml_declaration=True)
write(os.path.join(out, 'Updater', 'UpdateList.xml.gz'), gzip.compress(updates, mtime=0))
info = ET.Element('UpdateInfo', HttpRoot=HOST)
ET.SubElement(info, 'Product', Type=product.get('Type'), UpdateListHTTPURL=HOST + 'Updater/UpdateList.xml.gz',
              UpdateListName='UpdateList.xml', UpdateListHash=md5(updates), UpdateListCompressing='Zip',
              LatestVersion=latest)
write(os.path.join(out, 'Updater', 'UpdateInfo.xml'), ET.tostring(info, encoding='utf-8', xml_declaration=True))

#!/usr/bin/env python3
# Writes the two report templates (plain .docx) the wizard fills (TestWizardViewModel.CreateAct):
# a content control per tag of PrintConfig, and a table whose rows hold the isSelected/isFinished
# controls (one per script, filled in order by DocxTemplate.FixedTable), and the result keys of every
# script of the set (script_keys.tsv). Run it in this folder.
import os, re, zipfile, sys
from xml.sax.saxutils import escape

def sdt(tag):
    return ('<w:sdt><w:sdtPr><w:tag w:val="%s"/></w:sdtPr><w:sdtContent><w:r><w:t>[%s]</w:t></w:r></w:sdtContent></w:sdt>' % (tag, tag))

def para(*parts):
    return '<w:p>' + ''.join(parts) + '</w:p>'

def run(text):
    return '<w:r><w:t xml:space="preserve">%s</w:t></w:r>' % escape(text)

def cell(content):
    return '<w:tc><w:p>%s</w:p></w:tc>' % content

def doc(title, rows, factory):
    body = [para(run(title))]
    for label, tag in [('Оператор: ', 'operator'), ('Система: ', 'systemID'), ('АСКД: ', 'ascdID'),
                       ('Генератор: ', 'genID'), ('Осциллограф: ', 'oscModel'), ('Номер осциллографа: ', 'oscID'),
                       ('Заводской номер блока: ', 'serial'), ('Начало: ', 'start_date_time'),
                       ('Окончание: ', 'stop_date_time'), ('Длительность: ', 'elapsed_time'), ('Результат: ', 'result')]:
        body.append(para(run(label), sdt(tag)))
    table = '<w:tbl><w:tblPr><w:tblBorders><w:top w:val="single"/><w:bottom w:val="single"/><w:insideH w:val="single"/><w:insideV w:val="single"/></w:tblBorders></w:tblPr>'
    table += '<w:tr>' + cell(run('№')) + cell(run('Выбрана')) + cell(run('Время')) + '</w:tr>'
    for i in range(rows):
        table += '<w:tr>' + cell(run(str(i + 1))) + cell(sdt('isSelected')) + cell(sdt('isFinished')) + '</w:tr>'
    table += '</w:tbl>'
    body.append(table)
    body.append(results(factory))
    return ('<?xml version="1.0" encoding="UTF-8" standalone="yes"?>'
            '<w:document xmlns:w="http://schemas.openxmlformats.org/wordprocessingml/2006/main"><w:body>'
            + ''.join(body) + '</w:body></w:document>')

def scripts(factory):
    # The scripts of a set in the factory's order, with their names and result keys (script_keys.tsv).
    keys = {}
    for line in open('script_keys.tsv', encoding='utf-8'):
        if line.startswith('#') or not line.strip():
            continue
        cls, name, items = line.rstrip('\n').split('\t')
        keys[cls] = (name, [(k, int(n)) for k, n in (a.rsplit('=', 1) for a in items.split())])
    src = open(os.path.join('..', factory), encoding='utf-8').read()
    return [keys[cls] for cls in re.findall(r'new (\w+)\(\s*service', src)]

def results(factory):
    # Per script: one control per key of one value (a picture's tag as well: CreateAct puts the
    # picture of that name there, else the text), "<key>" and "<key>_r" for two values, and a table
    # with one row per value for more (DocxTemplate.FixedTable).
    body = []
    for name, keys in scripts(factory):
        body.append(para(run(name)))
        for key, n in keys:
            if n == 1:
                body.append(para(run(key + ': '), sdt(key)))
            elif n == 2:
                body.append(para(run(key + ': '), sdt(key), run(' '), sdt(key + '_r')))
        columns = [k for k, n in keys if n > 2]
        if columns:
            rows = max(n for k, n in keys if n > 2)
            table = '<w:tbl><w:tblPr><w:tblBorders><w:insideH w:val="single"/><w:insideV w:val="single"/></w:tblBorders></w:tblPr>'
            table += '<w:tr>' + ''.join(cell(run(k)) for k in columns) + '</w:tr>'
            for i in range(rows):
                table += '<w:tr>' + ''.join(cell(sdt(k) if i < dict(keys)[k] else '') for k in columns) + '</w:tr>'
            body.append(table + '</w:tbl>')
    return ''.join(body)

def write(path, title, rows, factory):
    with zipfile.ZipFile(path, 'w', zipfile.ZIP_DEFLATED) as z:
        z.writestr('[Content_Types].xml', '<?xml version="1.0" encoding="UTF-8"?><Types xmlns="http://schemas.openxmlformats.org/package/2006/content-types"><Default Extension="rels" ContentType="application/vnd.openxmlformats-package.relationships+xml"/><Default Extension="xml" ContentType="application/xml"/><Override PartName="/word/document.xml" ContentType="application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml"/></Types>')
        z.writestr('_rels/.rels', '<?xml version="1.0" encoding="UTF-8"?><Relationships xmlns="http://schemas.openxmlformats.org/package/2006/relationships"><Relationship Id="rId1" Type="http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument" Target="word/document.xml"/></Relationships>')
        z.writestr('word/document.xml', doc(title, rows, factory))

write('Report_RRU_VOR85.docx', 'Протокол проверки блока VOR-85', 38, 'VorScriptFactory.cs')
write('Report_RRU_ILS85.docx', 'Протокол проверки блока ILS-85', 36, 'IlsScriptFactory.cs')

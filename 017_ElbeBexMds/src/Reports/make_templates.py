#!/usr/bin/env python3
# Writes the two report templates (plain .docx) the wizard fills (TestWizardViewModel.CreateAct):
# a content control per tag of PrintConfig, and a table whose rows hold the isSelected/isFinished
# controls (one per script, filled in order by DocxTemplate.FixedTable).
import zipfile, sys
from xml.sax.saxutils import escape

def sdt(tag):
    return ('<w:sdt><w:sdtPr><w:tag w:val="%s"/></w:sdtPr><w:sdtContent><w:r><w:t>[%s]</w:t></w:r></w:sdtContent></w:sdt>' % (tag, tag))

def para(*parts):
    return '<w:p>' + ''.join(parts) + '</w:p>'

def run(text):
    return '<w:r><w:t xml:space="preserve">%s</w:t></w:r>' % escape(text)

def cell(content):
    return '<w:tc><w:p>%s</w:p></w:tc>' % content

def doc(title, rows):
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
    return ('<?xml version="1.0" encoding="UTF-8" standalone="yes"?>'
            '<w:document xmlns:w="http://schemas.openxmlformats.org/wordprocessingml/2006/main"><w:body>'
            + ''.join(body) + '</w:body></w:document>')

def write(path, title, rows):
    with zipfile.ZipFile(path, 'w', zipfile.ZIP_DEFLATED) as z:
        z.writestr('[Content_Types].xml', '<?xml version="1.0" encoding="UTF-8"?><Types xmlns="http://schemas.openxmlformats.org/package/2006/content-types"><Default Extension="rels" ContentType="application/vnd.openxmlformats-package.relationships+xml"/><Default Extension="xml" ContentType="application/xml"/><Override PartName="/word/document.xml" ContentType="application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml"/></Types>')
        z.writestr('_rels/.rels', '<?xml version="1.0" encoding="UTF-8"?><Relationships xmlns="http://schemas.openxmlformats.org/package/2006/relationships"><Relationship Id="rId1" Type="http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument" Target="word/document.xml"/></Relationships>')
        z.writestr('word/document.xml', doc(title, rows))

write('Report_RRU_VOR85.docx', 'Протокол проверки блока VOR-85', 38)
write('Report_RRU_ILS85.docx', 'Протокол проверки блока ILS-85', 36)

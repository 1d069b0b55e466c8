#!/usr/bin/env python3
"""Writes CoverTemplate.docx and CoverTemplateV10.docx beside this script: the summary report's
cover templates in their plainest WordprocessingML form. ValidateNotice.cs fills them by position:
the page header paragraph holding XXXNETXXX, and Tables[0..10] (v9) or Tables[0..13] (v10) with
the rows and cells listed below ("" = a blank row that the code fills)."""
import os
import zipfile
from xml.sax.saxutils import escape

W = 'http://schemas.openxmlformats.org/wordprocessingml/2006/main'
R = 'http://schemas.openxmlformats.org/officeDocument/2006/relationships'


def para(text, bold=False):
    rpr = '<w:rPr><w:b/></w:rPr>' if bold else ''
    run = f'<w:r>{rpr}<w:t xml:space="preserve">{escape(text)}</w:t></w:r>' if text else ''
    return f'<w:p>{run}</w:p>'


def table(rows):
    """rows: lists of cell texts; every row of a table has the same number of cells."""
    cols = len(rows[0])
    width = 9000 // cols
    grid = ''.join(f'<w:gridCol w:w="{width}"/>' for _ in range(cols))
    border = ''.join(f'<w:{b} w:val="single" w:sz="4" w:space="0" w:color="auto"/>'
                     for b in ('top', 'left', 'bottom', 'right', 'insideH', 'insideV'))
    body = ''.join('<w:tr>' + ''.join(f'<w:tc><w:tcPr><w:tcW w:w="{width}" w:type="dxa"/></w:tcPr>{para(c)}</w:tc>'
                                      for c in row) + '</w:tr>' for row in rows)
    return (f'<w:tbl><w:tblPr><w:tblW w:w="0" w:type="auto"/><w:tblBorders>{border}</w:tblBorders></w:tblPr>'
            f'<w:tblGrid>{grid}</w:tblGrid>{body}</w:tbl>')


def blank(cols):
    return [''] * cols


NOTICE = [['Administration / network', '', '', '', ''],
          ['Satellite name', '', '', '', ''],
          ['Notice ID (target notice ID)', '', '', 'Notification reason', '']]


def common(row1):
    # Rows 2, 5 and 8 take values; rows 12 to 21 take up to ten latitude ranges.
    return [['Exclusion zone', '', ''], row1, blank(3),
            ['Orbits', '', ''], ['Apogee / perigee / inclination', 'Station keeping', 'Precession'], blank(3),
            ['Earth station population', '', ''], ['Density', 'Average distance', 'Tracked satellites'], blank(3),
            ['Satellites in operation', '', ''], ['Up to ten latitude ranges', '', ''],
            ['From latitude', 'To latitude', 'Operating satellites']] + [blank(3) for _ in range(10)]


RANGES = ('Applicable ranges and limits',
          [['Beams', 'E/R', 'Group band (MHz)', 'Ranges with limits (MHz)', 'Group IDs', 'Limits'], blank(6)])
DATES = ('Dates of the groups',
         [['Group IDs', 'Date', 'Ranges (MHz)', 'Limits'], blank(4)])

V9 = [('Notice', NOTICE),
      ('Groups and minimum elevation angle',
       [['Beams', 'E/R', 'Lower frequency (MHz)', 'Upper frequency (MHz)', 'Minimum elevation angle']]),
      ('Masks and links', [['Mask ID', 'Direction', 'Lower frequency (MHz)', 'Upper frequency (MHz)', 'Orbits']]),
      ('Common data', common(['Exclusion zone method', 'Exclusion zone angle', ''])),
      RANGES, DATES,
      ('Minimum elevation angle check', [['Group IDs', 'Result'], blank(2)]),
      ('Exclusion zone check', [blank(1)]),
      ('Earth station population check', [blank(1)]),
      ('Operational latitude ranges check', [blank(1)]),
      ('Orbit check', [blank(1)])]

V10 = [('Notice', NOTICE),
       ('Scenario frequency ranges',
        [['Scenario', 'Direction', 'Lower frequency (MHz)', 'Upper frequency (MHz)']]),
       ('Masks and links', [['Mask ID', 'Direction', 'Lower frequency (MHz)', 'Upper frequency (MHz)', 'Assignments']]),
       ('Common data', common(['Minimum elevation angle', 'Exclusion zone method', 'Exclusion zone angle'])),
       RANGES, DATES,
       ('Frequency records and minimum elevation angle check', [['Scenario', 'Result'], blank(2)]),
       ('Exclusion zone check', [['Scenario', 'Result'], blank(2)]),
       ('Earth station population check', [['Scenario', 'Result'], blank(2)]),
       ('Operational latitude ranges check', [['Scenario', 'Result'], blank(2)]),
       ('Orbit check', [blank(1)]),
       ('Coverage of the applicable limits', [['Direction', 'Band (MHz)', 'RR reference', 'Covered by']]),
       ('Frequency overlap between scenarios', [['Scenario', 'Result'], blank(2)]),
       ('Mask link check', [['Scenario', 'Result'], blank(2)])]

CONTENT_TYPES = (
    '<?xml version="1.0" encoding="UTF-8" standalone="yes"?>'
    '<Types xmlns="http://schemas.openxmlformats.org/package/2006/content-types">'
    '<Default Extension="rels" ContentType="application/vnd.openxmlformats-package.relationships+xml"/>'
    '<Default Extension="xml" ContentType="application/xml"/>'
    '<Override PartName="/word/document.xml" '
    'ContentType="application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml"/>'
    '<Override PartName="/word/header1.xml" '
    'ContentType="application/vnd.openxmlformats-officedocument.wordprocessingml.header+xml"/>'
    '</Types>')
PACKAGE_RELS = (
    '<?xml version="1.0" encoding="UTF-8" standalone="yes"?>'
    '<Relationships xmlns="http://schemas.openxmlformats.org/package/2006/relationships">'
    '<Relationship Id="rId1" Target="word/document.xml" '
    'Type="http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument"/>'
    '</Relationships>')
DOCUMENT_RELS = (
    '<?xml version="1.0" encoding="UTF-8" standalone="yes"?>'
    '<Relationships xmlns="http://schemas.openxmlformats.org/package/2006/relationships">'
    '<Relationship Id="rId1" Target="header1.xml" '
    'Type="http://schemas.openxmlformats.org/officeDocument/2006/relationships/header"/>'
    '</Relationships>')
HEADER = (f'<?xml version="1.0" encoding="UTF-8" standalone="yes"?><w:hdr xmlns:w="{W}">'
          + para('EPFD validation summary: XXXNETXXX') + '</w:hdr>')


def write(name, sections):
    body = para('EPFD validation summary', bold=True)
    for title, rows in sections:
        body += para(title, bold=True) + table(rows)
    body += para('') + f'<w:sectPr><w:headerReference w:type="default" r:id="rId1"/></w:sectPr>'
    document = (f'<?xml version="1.0" encoding="UTF-8" standalone="yes"?>'
                f'<w:document xmlns:w="{W}" xmlns:r="{R}"><w:body>{body}</w:body></w:document>')
    path = os.path.join(os.path.dirname(os.path.abspath(__file__)), name)
    with zipfile.ZipFile(path, 'w', zipfile.ZIP_DEFLATED) as z:
        for part, xml in (('[Content_Types].xml', CONTENT_TYPES), ('_rels/.rels', PACKAGE_RELS),
                          ('word/document.xml', document), ('word/_rels/document.xml.rels', DOCUMENT_RELS),
                          ('word/header1.xml', HEADER)):
            # A fixed date keeps the output the same on every run.
            z.writestr(zipfile.ZipInfo(part, (2024, 1, 1, 0, 0, 0)), xml, zipfile.ZIP_DEFLATED)


write('CoverTemplate.docx', V9)
write('CoverTemplateV10.docx', V10)

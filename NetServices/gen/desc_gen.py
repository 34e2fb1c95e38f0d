#!/usr/bin/env python3
# Writes the typed data wrappers (C#, UrbType style) and the matching type section of the
# device description (uddb/*.dev) from one list, so the two never disagree.
# Kinds: E=enum (type), I=integer, R=real, B=bool, S=struct (type), T=text.
# Bitfield types (bits given per field) are u32 words.
import re, sys

def enums_from_cs(path):
    text = open(path, encoding='utf-8').read()
    out = []
    for m in re.finditer(r'public enum (\w+)\s*\{([^}]*)\}', text):
        items, values = [], {}
        for it in m.group(2).split(','):
            it = it.strip()
            if not it: continue
            n, v = [x.strip() for x in it.split('=')]
            values[n] = values[v] if v in values else int(v)
            # A name given as another name is that value again: the description lists each
            # value once, under its first name.
            if values[n] not in [a[1] for a in items]:
                items.append((n, values[n]))
        out.append((m.group(1), items))
    return out

def cs_type(kind, arg):
    return {'E': arg, 'I': 'long', 'R': 'double', 'B': 'bool', 'S': arg, 'T': 'string'}[kind]

def wrapper_cs(name, fields, vid_expr, bitfield):
    lines = []
    lines.append('  public partial class %s : DescType' % name)
    lines.append('  {')
    lines.append('    public const string TypeName = "%s";' % name)
    lines.append('    public %s(Instance instance) : base(instance) { }' % name)
    lines.append('    public %s(iDeviceLibrary lib) : base(lib, %s, TypeName) { }' % (name, vid_expr))
    lines.append('    public %s(IUddbNetService net) : this(net.DeviceLibrary) { }' % name)
    for f in fields:
        kind, fname, arg = f[0], f[1], (f[2] if len(f) > 2 and not isinstance(f[2], int) else None)
        t = cs_type(kind, arg)
        if kind == 'E':
            acc = 'get { return GetEnum<%s>("%s"); } set { SetEnum("%s", value); }' % (t, fname, fname)
        elif kind == 'I':
            acc = 'get { return GetInt("%s"); } set { SetInt("%s", value); }' % (fname, fname)
        elif kind == 'R':
            acc = 'get { return GetReal("%s"); } set { SetReal("%s", value); }' % (fname, fname)
        elif kind == 'B':
            acc = 'get { return GetBool("%s"); } set { SetBool("%s", value); }' % (fname, fname)
        elif kind == 'T':
            acc = 'get { return GetString("%s"); } set { SetString("%s", value); }' % (fname, fname)
        else:
            acc = 'get { return new %s(Item("%s")); }' % (t, fname)
        lines.append('    public %s %s { %s }' % (t, fname, acc))
        lines.append('    public Instance %sGetInstance() { return Item("%s"); }' % (fname, fname))
        lines.append('    public iTypeProxy %sItemProxyType() { return Proxy("%s"); }' % (fname, fname))
    lines.append('  }')
    return '\n'.join(lines)

def uddb_type(name, fields, bitfield, enum_sizes):
    out = []
    if bitfield:
        out.append('    bitfield u32 %s' % name)
        out.append('    {')
        for f in fields:
            bits = f[-1]
            if f[0] == 'E':
                out.append('        #enumeration(%s)' % f[2])
            out.append('        item %s[%d]' % (f[1], bits))
        out.append('    }')
    else:
        out.append('    struct %s' % name)
        out.append('    {')
        for f in fields:
            k = f[0]
            t = (f[2] if k == 'I' and len(f) > 2 else None) or {'I': 's64', 'R': 'fp44', 'B': 'u8', 'T': 'string'}.get(k) or f[2]
            out.append('        item %s %s' % (t, f[1]))
        out.append('    }')
    out.append('')
    return '\n'.join(out)

LAT = dict(zip('абвгдеёжзийклмнопрстуфхцчшщъыьэюя',
               'a b v g d e e zh z i y k l m n o p r s t u f kh ts ch sh shch - y - e yu ya'.replace('-', '').split(' ')))

def ascii_name(n):
    # The description's names are Latin: a Russian name is spelled in Latin letters there and
    # kept as the item's title.
    return ''.join(c if c.isascii() else (LAT.get(c.lower(), '_').capitalize() if c.isupper() else LAT.get(c, '_')) for c in n)

def uddb_enum(name, items):
    out = ['    enum u8 %s' % name, '    {']
    for n, v in items:
        out += ['        item %s' % ascii_name(n), '        {', '            value = %d' % v, '            title = "%s"' % n, '        }']
    out += ['    }', '']
    return '\n'.join(out)

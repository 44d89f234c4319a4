#!/usr/bin/env python3
"""The resource keys that the built desktop code and pages look up, and which of them nothing defines.

Reads the files MSBuild puts in the four WPF projects (Compile, Page, ApplicationDefinition: the part.props OutOfBuild
lists removed) and gathers the keys they look up: FindResource/TryFindResource/Resources[..]/SetResourceReference in
.cs, {StaticResource x}/{DynamicResource x} in .xaml. A key is a literal, a constant, a field or property (its
initialiser and what is assigned to it), a parameter (the arguments its callers pass), either side of a ?: or a
hidden-string accessor (Class.name(id) whose body is "_" + id: the key is that marker). A key counts as defined when
a built page or dictionary gives it an x:Key, or code adds it to Resources; an application definition's keys serve
only the files of its own folder. Prints each key defined nowhere with its first use, and each lookup whose key it
cannot tell; exits 1 when a key is missing.  Usage: python3 build/resource-keys.py [--list]
"""
import collections, html, json, os, re, subprocess, sys

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
THEME = os.path.join(ROOT, '010_Views/src/Themes/Morph.Theme.xaml')
STR = r'@?"(?:\\.|[^"\\\n])*"'
items = collections.defaultdict(set)
for p in ['Morph.Desktop', 'Morph.Desktop.App', 'Morph.Launcher', 'Morph.Server.Monitor', 'Morph.Core']:
    out = subprocess.run(['dotnet', 'msbuild', f'{ROOT}/build/{p}/{p}.csproj', '-getItem:Compile,Page,ApplicationDefinition'],
                         capture_output=True, text=True, check=True).stdout
    for kind, v in json.loads(out)['Items'].items():
        items['Core' if p == 'Morph.Core' else kind] |= {os.path.realpath(i['FullPath']) for i in v}
built = items['Compile'] | items['Page'] | items['ApplicationDefinition']
blank = lambda m: m.group(1) or re.sub(r'[^\n]', ' ', m.group(0))
text = {f: re.sub(r'(@"(?:""|[^"])*"|"(?:\\.|[^"\\\n])*")|//[^\n]*|/\*.*?\*/', blank,
                  open(f, encoding='utf-8-sig', errors='replace').read(), flags=re.S) for f in built | items['Core'] if f.endswith('.cs')}
btext = {f: t for f, t in text.items() if f in built}
markers, fields = set(), collections.defaultdict(list)
for f, t in text.items():
    cls = None
    for m in re.finditer(r'\b(?:class|struct)\s+(\w+)|\bstring\s+(\w+)\s*\(\s*int\s+(\w+)\s*\)\s*(?:=>|\{\s*return)\s*"_"\s*\+\s*\3\s*;'
                         r'|\bstring\??\s+(\w+)\s*(?:\(\s*\))?\s*(?:=>|=|\{\s*(?:get\s*\{\s*)?return)\s*([^;{}]+);', t):
        if m.group(1): cls = m.group(1)
        elif m.group(2): markers.add((cls, m.group(2)))
        else: fields[m.group(4)].append((cls, f, m.start(5), m.group(5)))

def args(t, i):  # the top-level arguments from t[i] up to the closing bracket
    depth, start, out = 0, i, []
    for j in range(i, len(t)):
        c = t[j]
        if c in '([{': depth += 1
        elif c in ')]}':
            if depth == 0: return out + [t[start:j]]
            depth -= 1
        elif c == ',' and depth == 0: out.append(t[start:j]); start = j + 1
    return out

unknown, line = [], lambda t, p: t.count('\n', 0, p) + 1
def cannot(a, f, pos):
    unknown.append(f'{os.path.relpath(f, ROOT)}:{line(text[f], pos)}: {" ".join(a.split())}')
    return []

DECL = r'\s*(?:params\s+|this\s+)?(?!(?:ref|out|in|new|return)\s)[\w.<>\[\]?]+\s+\w+\s*(?:=.*)?'
def keys_of(a, f, pos, depth=0):  # -> the keys; what it cannot tell goes to unknown
    a = re.sub(r'^\s*(?:\w+:(?!:)\s*)?(?:\((?:object|string)\)\s*)?', '', a).strip().rstrip('!')
    t = text.get(f, '')
    if a in ('null', 'string.Empty', '""', 'default'): return []  # no key: the callers skip it
    if re.fullmatch(STR, a): return [a.lstrip('@')[1:-1]]
    m = re.fullmatch(r'nameof\(([\w.]+)\)', a)
    if m: return [m.group(1).split('.')[-1]]
    m = re.fullmatch(r'[^?"]+\?([^:]+):(.+)', a, re.S)  # cond ? x : y
    if m:
        return keys_of(m.group(1), f, pos, depth + 1) + keys_of(m.group(2), f, pos, depth + 1)
    m = re.fullmatch(r'(?:global::)?(?:([\w.]+)\.)?(\w+)\s*\(\s*(-?(?:0x[0-9A-Fa-f]+|\d+))\s*\)', a)
    if m and (((m.group(1) or '').split('.')[-1], m.group(2)) in markers or not m.group(1) and m.group(2) in {n for _, n in markers}):
        return ['_' + str(int(m.group(3), 0))]
    m = re.fullmatch(r'(?:global::|this\.|self\.)?(?:([\w.]+)\.)?(\w+)(\(\))?', a)
    if not m or depth > 5: return cannot(a, f, pos)
    cls, name = (m.group(1) or '').split('.')[-1], m.group(2)
    if cls in ('SystemColors', 'SystemParameters', 'SystemFonts'): return []  # WPF's own keys
    decl = list(re.finditer(r'\b(?:System\.)?[Ss]tring\??\s+' + name + r'\b', t[:pos]))
    o = t.rfind('(', 0, decl[-1].start()) if decl else -1
    sig = re.search(r'\b(\w+)\s*(?:<[^<>]*>)?\s*$', t[max(0, o - 200):o]) if o > 0 and not re.search(r'[;{}]', t[o:decl[-1].start()]) else None
    plist = args(t, o + 1) if sig else []
    if sig and re.match(r'\s*(?:where[^{]*)?[{=]', t[o + 1 + len(','.join(plist)) + 1:]) and not cls and not m.group(3):  # a parameter: what the callers pass, else its default
        params = [(p.split('=')[0].split()[-1], p.split('=', 1)[1] if '=' in p else None) for p in plist]
        names, i = [p for p, _ in params], [p for p, _ in params].index(name)
        owner = re.findall(r'\b(?:class|struct)\s+(\w+)', t[:o])[-1:]
        found = []
        for g, u in btext.items():
            for c in [] if sig.group(1) not in u else re.finditer(r'(?<![\w.])(?:([A-Z]\w*)\.)?' + sig.group(1) + r'\s*(?:<[^<>]*>)?\s*\(', u):
                al = args(u, c.end())
                if ([c.group(1)] if c.group(1) else []) != owner and (c.group(1) or g != f and not re.search(
                        r'\b(?:class|using static [\w.]*)\s*' + ''.join(owner) + r'\b', u)) or al and re.fullmatch(DECL, al[0]): continue
                named = {x.split(':')[0].strip(): x.split(':', 1)[1] for x in al if re.match(r'\s*\w+\s*:(?!:)', x)}
                plain = [x for x in al if not re.match(r'\s*\w+\s*:(?!:)', x) and x.strip()]
                if len(plain) > len(params) and not plist[-1].lstrip().startswith('params') or not set(named) <= set(names) \
                        or len(plain) + len(named) < len([d for _, d in params if d is None]): continue
                v = named.get(name, plain[i] if i < len(plain) else params[i][1])
                found += keys_of(v, g, c.start(), depth + 1) if v is not None else []
        return found
    vals = [(g, p, v) for c, g, p, v in fields.get(name, []) if (g == f if not cls else c == cls)]
    vals += [(f, x.start(1), x.group(1)) for x in re.finditer(r'(?<![\w.])(?:this\.|self\.)?' + name + r'\s*=(?![=>])\s*([^;]*);', t)]
    if not vals: return cannot(a, f, pos)
    found = []
    for g, p, v in vals:
        if v.strip() == 'value':  # a setter: what is assigned to its property
            prop = list(re.finditer(r'\bstring\s+(\w+)\s*\{', text[g][:p]))[-1].group(1)
            v = [(h, x.start(1), x.group(1)) for h, u in btext.items() if prop in u for x in re.finditer(r'\.' + prop + r'\s*=(?![=>])\s*([^;]*);', u)]
            found += [k for h, q, e in v for k in keys_of(e, h, q, depth + 1)]
            found += [x for h in built if h.endswith('.xaml') for x in re.findall(r'\b' + prop + r'="([^"{]+)"', open(h).read())]
        else:
            found += keys_of(v, g, p, depth + 1)
    return found

uses, defined = collections.defaultdict(list), collections.defaultdict(set)
for f in sorted(built):
    if f.endswith('.xaml'):
        t = re.sub(r'<!--.*?-->', lambda m: re.sub(r'[^\n]', ' ', m.group(0)), open(f, encoding='utf-8-sig').read(), flags=re.S)
        for m in re.finditer(r'\{(?:StaticResource|DynamicResource)\s+(?:ResourceKey\s*=\s*)?([^{}\s,]+)\s*\}|<(?:StaticResource|DynamicResource)\s+ResourceKey="([^"{]+)"', t):
            uses[html.unescape(m.group(1) or m.group(2))].append((f, line(t, m.start())))
        for m in re.finditer(r'x:Key="([^"{]+)"', t):
            defined[html.unescape(m.group(1))].add(f)
        continue
    t = text[f]
    for m in re.finditer(r'\b(?:Try)?FindResource\s*(?:<[\w.]+>)?\s*\(|\bSetResourceReference\s*\(|\bResources\s*(\[|\.Add\s*\()', t):
        a = args(t, m.end())
        a = a[1:] if m.group().startswith('SetRes') else a
        if not a or not a[0].strip() or re.fullmatch(DECL, a[0]): continue  # a declaration
        adds = m.group(1) and (m.group(1) != '[' or re.match(r'\s*=[^=]', t[m.end() + len(a[0]) + 1:]))
        for key in keys_of(a[0], f, m.start()):
            if adds: defined[key].add(f)
            else: uses[key].append((f, line(t, m.start())))

covered = lambda key, f: any(d not in items['ApplicationDefinition'] or f.startswith(os.path.dirname(d) + '/') for d in defined.get(key, ()))
miss = {k: u for k, v in uses.items() if (u := [(f, l) for f, l in v if not covered(k, f)])}
theme = {k for k in uses if THEME in defined.get(k, ())}
n = lambda s, mk: len([k for k in s if bool(re.fullmatch(r'_-?\d+', k)) == mk])
print(f'{len(uses)} keys looked up ({n(uses, False)} plain, {n(uses, True)} markers); the theme dictionary holds '
      f'{n(theme, False)} plain and {n(theme, True)} markers; {len(miss)} defined nowhere; {len(unknown)} lookups of a key that cannot be told')
for k, v in sorted(miss.items()):
    print(f'missing {k}  ({os.path.relpath(v[0][0], ROOT)}:{v[0][1]}{f" and {len(v) - 1} more" if len(v) > 1 else ""})')
for u in unknown: print('cannot tell the key of', u)
if '--list' in sys.argv: print(json.dumps({k: [f'{os.path.relpath(f, ROOT)}:{l}' for f, l in v] for k, v in miss.items()}, indent=0))
sys.exit(1 if miss else 0)

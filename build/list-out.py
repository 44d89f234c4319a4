#!/usr/bin/env python3
"""Keeps the build green: builds a project, lists each file that has a compile error as out of the build
(in its part's part.props, with the first error as the reason), and repeats until the project builds.
It never changes a source file.

  python3 build/list-out.py build/Morph.Core/Morph.Core.csproj          # list out until green
  python3 build/list-out.py --retry build/Morph.Core/Morph.Core.csproj  # first bring every out file of the
                                                                        # project's parts back (but those whose
                                                                        # reason was written by hand), then list
                                                                        # out again
  python3 build/list-out.py [--retry]                                   # every project, lowest layer first
"""
import os, re, subprocess, sys
from xml.sax.saxutils import escape, unescape

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
ERR = re.compile(r"^\s*(?P<file>/[^(:]+\.(?:cs|xaml))(?:\((?P<line>\d+),\d+\))?\s*:\s*error (?P<code>\w+):\s*(?P<msg>.*?)(?: \[[^\]]*\])?$")
START, END = '  <ItemGroup Label="Out of the build for now">\n', "  </ItemGroup>\n</Project>"

def parts_of(project):
    text = open(project).read()
    return [os.path.normpath(os.path.join(os.path.dirname(project), p)) for p in re.findall(r'Import Project="([^"]*part\.props)"', text)]

def read_out(props):
    text = open(props).read()
    found = re.findall(r'<OutOfBuild Include="\$\(MSBuildThisFileDirectory\)([^"]+)" Why="([^"]*)"', text)
    return {unescape(p, {"&quot;": '"'}): unescape(w, {"&quot;": '"'}) for p, w in found}

def write_out(props, out):
    text = open(props).read()
    head = text[: text.index(START) + len(START)]
    lines = "".join(f'    <OutOfBuild Include="$(MSBuildThisFileDirectory){escape(p, {chr(34): "&quot;"})}" Why="{escape(w, {chr(34): "&quot;"})}" />\n'
                    for p, w in sorted(out.items()))
    open(props, "w").write(head + lines + END + "\n")

def build(project):
    proc = subprocess.run(["dotnet", "build", project, "-v", "q", "-nologo", "-clp:NoSummary", "-p:TreatWarningsAsErrors=false"],
                          capture_output=True, text=True, cwd=ROOT)
    return proc.returncode, proc.stdout + proc.stderr

def source_of(path):
    """A file that XAML generated (obj/.../X.g.cs) stands for its .xaml page, named in its checksum pragma."""
    if path.endswith(".g.cs") and os.sep + "obj" + os.sep in path:
        with open(path, encoding="utf-8-sig", errors="replace") as f:
            m = re.match(r'#pragma checksum "([^"]+)"', f.readline().strip())
        if m:
            return os.path.normpath(os.path.join(os.path.dirname(path), m[1]))
    return path

def why(code, msg):
    msg = re.sub(r" \(are you missing [^)]*\)", "", msg)
    msg = re.sub(r"\s+", " ", msg)
    return f"{code}: {msg}"[:160]

ORDER = ["Morph.Core", "Morph.Server", "Morph.Server.WebConsole", "Morph.Agent", "MorphCmd", "Morph.Desktop"]

def main(argv):
    retry = "--retry" in argv
    projects = [a for a in argv if not a.startswith("--")]
    if not projects:
        for name in ORDER:
            print(f"== {name}", flush=True)
            if one(os.path.join(ROOT, "build", name, name + ".csproj"), retry):
                return 1
        return 0
    return one(os.path.abspath(projects[0]), retry)

def one(project, retry):
    parts = parts_of(project)
    previous = {}
    if retry:
        # An entry whose reason was written by hand (not a compiler's error code) stays: a second copy, a
        # file kept out on purpose. A reason that names what the file waits on ("waits on ...") is retried,
        # and kept if the file still does not compile.
        for props in parts:
            previous.update({os.path.join(os.path.dirname(props), p): w for p, w in read_out(props).items() if w.startswith("waits on")})
            write_out(props, {p: w for p, w in read_out(props).items() if not re.match(r"(CS|MC)\d{4}|waits on", w)})
    for round_ in range(1, 200):
        rc, log = build(project)
        found = {}
        for line in log.splitlines():
            m = ERR.match(line)
            if m:
                # A #line directive of generated code may name its page with backslashes.
                f = source_of(os.path.abspath(m["file"].replace("\\", "/")))
                if os.path.exists(f) and f not in found:
                    found[f] = why(m["code"], m["msg"])
        if rc == 0:
            print(f"round {round_}: green")
            return 0
        if not found:
            print(log[-4000:])
            print(f"round {round_}: errors that name no source file: mend them by hand")
            return 1
        added = 0
        for props in parts:
            base = os.path.dirname(props) + os.sep
            out = read_out(props)
            for f, w in found.items():
                if f.startswith(base):
                    rel = os.path.relpath(f, os.path.dirname(props))
                    if rel not in out:
                        out[rel] = previous.get(f, w)
                        added += 1
            write_out(props, out)
        print(f"round {round_}: {len(found)} files with errors, {added} listed out", flush=True)
        if added == 0:
            print("\n".join(l for l in log.splitlines() if "error" in l)[:4000])
            print("errors in files of other projects: build those first")
            return 1
    return 1

if __name__ == "__main__":
    sys.exit(main(sys.argv[1:]))

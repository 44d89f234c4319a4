#!/usr/bin/env python3
"""Prints, per part and in total, how many of the first commit's .cs files are in the build and how many are out
(listed in the part's part.props as OutOfBuild and compiled by no project file under build/)."""
import os, re, subprocess

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
os.chdir(ROOT)
git = lambda *a: subprocess.run(["git", *a], capture_output=True, text=True, check=True).stdout
first = git("rev-list", "--max-parents=0", "HEAD").split()[-1]
files = [f for f in git("ls-tree", "-r", "--name-only", first).splitlines() if f.endswith(".cs")]
parts = sorted({f.split("/")[0] for f in files})
elsewhere = set()
for d, _, names in os.walk("build"):
    for n in names:
        if n.endswith(".csproj"):
            elsewhere |= {os.path.normpath(os.path.join(d, p)) for p in re.findall(r'<Compile Include="([^"*]+\.cs)"', open(os.path.join(d, n)).read())}
total_in = total_out = 0
print(f"{'part':40} {'in':>6} {'out':>6}")
for part in parts:
    mine = {f for f in files if f.startswith(part + "/")}
    text = open(os.path.join(part, "part.props")).read()
    out = {part + "/" + p for p in re.findall(r'<OutOfBuild Include="\$\(MSBuildThisFileDirectory\)([^"]+)"', text)} & mine
    out -= elsewhere
    total_in += len(mine) - len(out)
    total_out += len(out)
    print(f"{part:40} {len(mine) - len(out):6} {len(out):6}")
print(f"{'total':40} {total_in:6} {total_out:6}")

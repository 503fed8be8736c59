#!/usr/bin/env python3
"""Seeds the registry stand-in (advapi32.c) with string values, as a machine would have them:
seed.py 'KEY\\PATH' 'Value name' 'data' [...more triples]; the root is $REGISTRY_STUB_ROOT."""
import os, struct, sys

root = os.path.join(os.environ.get("REGISTRY_STUB_ROOT") or "/tmp/registry-stub", "hkey_local_machine")
args = sys.argv[1:]
for key, name, data in zip(args[0::3], args[1::3], args[2::3]):
    folder = os.path.join(root, *[part.lower() for part in key.split("\\") if part])
    os.makedirs(folder, exist_ok=True)
    with open(os.path.join(folder, (name.lower() or "@") + ".val"), "wb") as f:
        f.write(struct.pack("<I", 1) + (data + "\0").encode("utf-16-le"))  # REG_SZ

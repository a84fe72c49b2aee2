#!/usr/bin/env bash
# Installs the Debian packages the program needs, where they are missing.
set -euo pipefail
need=""
for p in mono-complete mono-fastcgi-server4 nginx postgresql curl; do
    dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q $need
fi

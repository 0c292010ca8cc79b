#!/usr/bin/env bash
# Starts the stand-in Click, PayMe and Ixtano servers and the iiko Front host example with the plugin.
# The servers stop when the example ends (quit or end of input).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build iiko-ixtano.slnx -nologo -v q
out=bin/Debug/net48
coproc servers { exec mono "stubs/Servers/$out/Servers.exe" 1>&2; }
sleep 2
mono "stubs/Host/$out/Host.exe" "src/Plugin/$out/Plugin.dll"

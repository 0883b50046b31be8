#!/bin/sh
# Starts Handheld Performer under mono with the stand-ins from stubs/ (see README).
# The install folder and the data folder of the device are made at the root of the file system,
# where MONO_IOMAP=all maps the program's backslash paths. The card FIFO and its EEPROM file live
# in run/, the working directory. The help pages are installed afresh each time; the browser
# stand-in is put on PATH.
set -e
ROOT="$(cd "$(dirname "$0")" && pwd)"
dotnet build "$ROOT/HandheldPerformer.csproj" -nologo -v q >/dev/null
INSTALL="/Program Files/Handheld Performer"
mkdir -p "$INSTALL/doc" "/My Documents/Personal" "$ROOT/run"
for f in "$ROOT"/install/*.txt; do
    [ -e "$INSTALL/$(basename "$f")" ] || cp "$f" "$INSTALL/"
done
cp "$ROOT"/install/doc/* "$INSTALL/doc/"
cd "$ROOT/run"
export MONO_IOMAP=all FONTCONFIG_FILE="$ROOT/stubs/fonts/fonts.conf" PATH="$ROOT/stubs/browser:$PATH"
export LD_PRELOAD="$ROOT/bin/Debug/net48/libttyshim.so"
exec mono "$ROOT/bin/Debug/net48/HandheldPerformer.exe" "$@"

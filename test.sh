#!/bin/bash
# Builds the program, its stand-ins and the tests, then runs every test under Xvfb with the
# stand-ins (see README). Tests install the shipped files into /Program Files/Handheld Performer.
set -e
ROOT="$(cd "$(dirname "$0")" && pwd)"
dotnet build "$ROOT/tests/Tests.csproj" -nologo -v q
RUNNER="$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3" -name xunit.console.exe -path '*net48*' | head -1)"
mkdir -p "$ROOT/run/test"
cd "$ROOT/run/test"
export MONO_IOMAP=all FONTCONFIG_FILE="$ROOT/stubs/fonts/fonts.conf"
export LD_LIBRARY_PATH="$ROOT/bin/Debug/net48${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export HP_CARD_PROFILE="$ROOT/run/test/profile.txt" HP_ROOT="$ROOT"
export PATH="$ROOT/stubs/browser:$PATH" HP_BROWSER_LOG="$ROOT/run/test/browser.log"
unset HP_CARD_NAME HP_CARD_ABSENT
if [ -z "$DISPLAY" ]; then
    rm -f display
    Xvfb -displayfd 3 -screen 0 800x600x24 -nolisten tcp 3>display 2>/dev/null &
    XVFB=$!
    trap 'kill $XVFB' EXIT
    for i in $(seq 100); do [ -s display ] && break; sleep 0.1; done
    export DISPLAY=":$(cat display)"
fi
set +e
set -o pipefail
export LD_PRELOAD="$ROOT/bin/Debug/net48/libttyshim.so"
mono "$RUNNER" "$ROOT/tests/bin/Debug/net48/Tests.dll" -noshadow "$@" | tee "$ROOT/run/test/result.log"
RC=$?
# The closing line, counted from the runner's summary.
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$ROOT/run/test/result.log" |
    awk '{ print $1 - $2 - $3 - $4 " passed, " $2 + $3 " failed, " $4 " skipped" }'
exit $RC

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
    Xvfb -displayfd 3 -screen 0 800x600x24 -nolisten tcp 3>display 2>xvfb.log &
    XVFB=$!
    # Waited for on exit: a server still closing leaves the next run's display unreachable.
    trap 'kill $XVFB; wait $XVFB' EXIT
    for i in $(seq 300); do [ -s display ] && break; sleep 0.1; done
    export DISPLAY=":$(cat display)"
fi
set +e
export LD_PRELOAD="$ROOT/bin/Debug/net48/libttyshim.so"
# Mono may hang on shutdown with the program's window thread still in a message loop, so once
# the runner has printed its summary it gets a few seconds and is then stopped; a run that never
# finishes is stopped after 40 minutes.
: > result.log
mono "$RUNNER" "$ROOT/tests/bin/Debug/net48/Tests.dll" -noshadow -noappdomain "$@" > result.log 2>&1 &
PID=$!
unset LD_PRELOAD
tail -n +1 -f --pid=$PID result.log &
for i in $(seq 2400); do
    kill -0 $PID 2>/dev/null || break
    if grep -q "=== TEST EXECUTION SUMMARY ===" result.log; then
        sleep 5
        break
    fi
    sleep 1
done
kill -9 $PID 2>/dev/null
wait $PID 2>/dev/null
sleep 1
# The closing line, counted from the runner's summary.
SUMMARY="$(sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' result.log)"
[ -n "$SUMMARY" ] || { echo "the test runner did not finish"; exit 1; }
set -- $SUMMARY
echo "$(($1 - $2 - $3 - $4)) passed, $(($2 + $3)) failed, $4 skipped"
[ "$2" = 0 ] && [ "$3" = 0 ]

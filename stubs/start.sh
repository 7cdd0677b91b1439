#!/bin/bash
# start.sh: builds galneTra and the host stand-ins, lays out run/, and starts everything:
# Xvfb at 480x272 on :99 or the next free display (only when $DISPLAY is unset), the board
# stand-in in the foreground (type its commands: help, prog, key N, sugar+, credit N, state N,
# quit ...) and galneTra in the background (output in run/galneTra.log). "quit" or Ctrl-C stops
# everything. Without a terminal on stdin the board stand-in serves until it is killed, so
# commands can also be piped in: (sleep 30; echo prog; sleep 5; echo quit) | stubs/start.sh
#   stubs/start.sh [-v]      -v: the board stand-in prints every frame to stderr
# Screenshot of the headless screen:  import -window root -display :99 shot.png
set -u
ROOT=$(cd "$(dirname "$0")/.." && pwd)
RUN=$ROOT/run
BIN=$RUN/bin
export GALNETRA_PIDFILE=$RUN/galneTra.pid   # galneTra's pid; svchost1 rewrites it on restart

say() { echo "start.sh: $*" >&2; }
die() { say "$*"; exit 1; }

# ---- build ----
mkdir -p "$BIN"
say "building galneTra into run/bin"
built=1
dotnet build "$ROOT/src/galneTra.csproj" -c Release -o "$BIN" -nologo -v q || built=0
say "building the stand-ins"
gcc -shared -fPIC -O2 -o "$BIN/ptyshim.so" "$ROOT/stubs/ptyshim/ptyshim.c" -ldl || die "ptyshim does not build"
gcc -shared -fPIC -O2 -o "$BIN/libcoredll.so" "$ROOT/stubs/coredll/coredll.c" -lX11 -lXtst || die "libcoredll does not build"
dotnet build "$ROOT/stubs/board/board.csproj" -c Release -o "$RUN/board" -nologo -v q || die "the board stand-in does not build"
install -D -m755 "$ROOT/stubs/svchost1/svchost1.sh" /Windows/svchost1.exe \
    || say "cannot install /Windows/svchost1.exe (needs root): a restart of galneTra will fail"

# ---- runtime folders, beside run/bin ----
if [ ! -d "$RUN/calvivelData" ]; then   # only when first laid out: saved (or removed) settings stay
    mkdir -p "$RUN/calvivelData" && cp "$ROOT"/src/calvivelData/*.da2 "$RUN/calvivelData/"
fi
mkdir -p "$RUN/calvivelMessages" "$RUN/calvivelDataAudit" "$RUN/calvivelGUI/web"
for d in calvivelMessages calvivelGUI rheaCustomization; do
    [ -d "$ROOT/src/$d" ] && mkdir -p "$RUN/$d" && cp -rn "$ROOT/src/$d/." "$RUN/$d/"
done
[ $built = 1 ] && [ -f "$BIN/galneTra.exe" ] || die "galneTra does not build yet; the stand-ins are built, run/ is laid out"

# ---- start ----
XVFB_PID= LAUNCH_PID=
cleanup() {
    [ -n "$LAUNCH_PID" ] && kill "$LAUNCH_PID" 2>/dev/null
    [ -f "$GALNETRA_PIDFILE" ] && kill "$(cat "$GALNETRA_PIDFILE")" 2>/dev/null
    rm -f "$GALNETRA_PIDFILE" "$BIN/COM2" "$BIN/COM4"
    [ -n "$XVFB_PID" ] && kill "$XVFB_PID" 2>/dev/null
}
trap cleanup EXIT
trap 'exit 130' INT TERM

if [ -z "${DISPLAY:-}" ]; then   # our own Xvfb, on :99 or the next free display
    n=99
    while [ -e /tmp/.X$n-lock ] || [ -e /tmp/.X11-unix/X$n ]; do n=$((n + 1)); done
    export DISPLAY=:$n
    Xvfb :$n -screen 0 480x272x24 -nolisten tcp >"$RUN/xvfb.log" 2>&1 &
    XVFB_PID=$!
    for _ in $(seq 50); do [ -S /tmp/.X11-unix/X$n ] && break; sleep 0.1; done
    [ -S /tmp/.X11-unix/X$n ] || die "Xvfb did not start (see run/xvfb.log)"
fi
say "DISPLAY=$DISPLAY (screenshot: import -window root -display $DISPLAY shot.png); galneTra's output goes to run/galneTra.log"

rm -f "$BIN/COM2" "$BIN/COM4" "$GALNETRA_PIDFILE"
(   # waits for the board stand-in's ports, then becomes galneTra
    for _ in $(seq 100); do [ -e "$BIN/COM2" ] && [ -e "$BIN/COM4" ] && break; sleep 0.1; done
    cd "$BIN" || exit 1
    echo $BASHPID > "$GALNETRA_PIDFILE"
    MONO_IOMAP=all LD_PRELOAD="$BIN/ptyshim.so" exec mono galneTra.exe >>"$RUN/galneTra.log" 2>&1
) &
LAUNCH_PID=$!

mono "$RUN/board/board.exe" "$@" "$BIN"

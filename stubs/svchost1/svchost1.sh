#!/bin/bash
# STAND-IN for \Windows\svchost1.exe, the update checker that galneTra starts in
# Form00Main.RestartBoot just before it exits. This one waits for galneTra (its parent) to exit
# and starts it again: same command line, same environment (inherited), same working folder.
# stubs/start.sh installs it as /Windows/svchost1.exe: Mono's Process.Start maps the name
# \Windows\svchost1.exe to /Windows/svchost1.exe and runs the script.
# If GALNETRA_PIDFILE is set, the new process id is written there (start.sh stops it by that).
parent=$PPID
mapfile -d '' -t cmd < "/proc/$parent/cmdline"
exe=$(readlink "/proc/$parent/exe")
cwd=$(readlink "/proc/$parent/cwd")
[ ${#cmd[@]} -gt 0 ] && [ -n "$exe" ] || { echo "svchost1 stand-in: cannot read process $parent" >&2; exit 1; }

state() { sed 's/.*) //' "/proc/$parent/stat" 2>/dev/null | cut -d' ' -f1; }
while [ -d "/proc/$parent" ] && [ "$(state)" != Z ]; do sleep 0.2; done

echo "svchost1 stand-in: restarting ${cmd[*]} in $cwd" >&2
cd "$cwd" || exit 1
[ -n "$GALNETRA_PIDFILE" ] && echo $$ > "$GALNETRA_PIDFILE"
exec -a "${cmd[0]}" "$exe" "${cmd[@]:1}"

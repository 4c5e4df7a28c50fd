#!/usr/bin/env bash
# Stand-in Windows desktop: runs COMMAND... with libuser32.so, stand-in browser and CDViewer windows,
# a Mono registry holding the browsers named in $BROWSERS and a Mono event log, all in $USER32_DESKTOP.
set -u
stubs=$(cd "$(dirname "$0")" && pwd)
export USER32_DESKTOP=${USER32_DESKTOP:-$(mktemp -d)}
d=$USER32_DESKTOP
mkdir -p "$d"
cc -shared -fPIC -o "$d/libuser32.so" "$stubs/user32.c" || exit 1
cc -o "$d/window" "$stubs/window.c" || exit 1
for name in msedge.exe chrome.exe CDViewer; do cp "$d/window" "$d/$name"; done
export MONO_REGISTRY_PATH=$d/registry MONO_EVENTLOG_TYPE=local:$d/eventlog
export LD_LIBRARY_PATH=$d${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}

for browser in ${BROWSERS-msedge chrome}; do
    case $browser in msedge) key=msedgehtm ;; chrome) key=chromehtml ;; *) continue ;; esac
    mkdir -p "$MONO_REGISTRY_PATH/ClassesRoot/$key/shell/open/command"
    printf '<values>\n  <value name="" type="string">&quot;%s&quot;</value>\n</values>\n' "$d/$browser.exe" \
        > "$MONO_REGISTRY_PATH/ClassesRoot/$key/shell/open/command/values.xml"
done

for i in 1 2; do
    "$d/CDViewer" &
    until [ "$(cat "$d/foreground" 2>/dev/null)" = "$!" ]; do sleep 0.1; done
done

"$@"
status=$?

cut -f1 "$d/started" | xargs kill 2>/dev/null
echo "== started"; cat "$d/started"
echo "== zorder"; cat "$d/zorder" 2>/dev/null
echo "== event log"
for entry in $(ls -v "$d"/eventlog/Application/*.log 2>/dev/null); do sed '1,/^ReplacementStrings/d' "$entry" | tr -d '\0'; echo; done
exit $status

#!/usr/bin/env bash
# Runs each job of the installer as a user does: the real exe under one Xvfb display, its boxes answered
# with xdotool (Return: Yes or OK, Tab Return: No, Escape: Cancel), each case in a fresh HOME.
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
[ -n "${IN_XVFB-}" ] || { dotnet build "$root/src" -nologo -v q || exit 1; IN_XVFB=1 exec xvfb-run -a bash "$0"; }
unset XDG_CONFIG_HOME
exe=$root/src/bin/Debug/net48/Setup.exe title="SilenceCut pour Premiere Pro" passed=0 failed=0
target=.config/Adobe/CEP/extensions/com.silencecut.premiere

# Starts Setup.exe with the arguments in $1, answers its boxes in turn with the keys of the others, and
# returns its exit code: 99 when a box is missing or the exe is still running after the last answer.
setup() {
  mono "$exe" $1 & local pid=$! keys w
  shift
  for keys in "$@"; do
    w=$(timeout 30 xdotool search --sync --onlyvisible --name "$title" | head -1)
    [ -n "$w" ] || { kill $pid 2>/dev/null; return 99; }
    xdotool windowfocus --sync "$w" key $keys
    for i in {1..50}; do xdotool search --onlyvisible --name "$title" | grep -qx "$w" || break; sleep 0.2; done
  done
  for i in {1..50}; do kill -0 $pid 2>/dev/null || break; sleep 0.2; done
  kill $pid 2>/dev/null && { wait $pid; return 99; }
  wait $pid
}
same() { diff -r "$@" "$root/extension"; }
debug_mode() { grep -qs '>1</value>' ".mono/registry/CurrentUser/software/adobe/csxs.$1/values.xml"; }

extract() { setup "/extract out" && same out && ! [ -e .mono/registry ]; }
extract_below_a_file() { touch file; setup "/extract file/out" Return; [ $? = 1 ]; }
install() { setup "" Return Return Return && same $target && debug_mode 11 && debug_mode 12; }
install_without_debug_mode() { setup "" Return "Tab Return" Return && same $target && ! debug_mode 11 && ! debug_mode 12; }
decline() { setup "" "Tab Return" && ! [ -e $target ]; }
reinstall() {
  install && echo changed > $target/index.html && touch $target/old &&
    setup "" Return Return && same -x old $target && [ -e $target/old ]
}
uninstall() { install && setup "" "Tab Return" Return && ! [ -e $target ] && debug_mode 11 && debug_mode 12; }
cancel() { setup "/extract $target" && setup "" Escape && same $target; }

for t in extract extract_below_a_file install install_without_debug_mode decline reinstall uninstall cancel; do
  export HOME=$(mktemp -d)
  cd "$HOME"
  if $t; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $t"; fi
  cd "$root"
  rm -rf "$HOME"
done
echo "$passed passed, $failed failed"
[ $failed = 0 ]

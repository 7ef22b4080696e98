#!/usr/bin/env bash
# Runs the built updater in fresh installation folders; needs a screen (xvfb-run -a) and xdotool.
cd "$(dirname "$0")/.." || exit 2
tmp=$(mktemp -d); trap 'rm -rf "$tmp"' EXIT
true & gone=$!; wait
# lay [stubs]: a new installation folder in $dir with the exe, and the stand-ins when asked
lay() { dir=$(mktemp -d -p "$tmp"); cp build/activate-update.exe "$dir" && { [ -z "$1" ] || cp -r stubs/. "$dir"; }; }
start() { timeout 60 mono "$dir/activate-update.exe" "$@" > "$dir/out" & up=$!; }
# answer CAPTION: waits for the message box, then presses Return until the updater has ended
answer() {
  timeout 30 xdotool search --sync --name "$1" > /dev/null || return
  while kill -0 $up 2> /dev/null; do xdotool key Return; sleep 0.3; done
}

bad_invocations() {
  lay stubs || return
  for a in "" abc 0 -1 "1 2"; do timeout 30 mono "$dir/activate-update.exe" $a >> "$dir/out"; [ $? = 2 ] || return; done
  [ ! -s "$dir/out" ]
}
missing_launcher() { lay && start $gone && answer "Survival Prime Evil updater" || return; wait $up; [ $? = 1 ]; }
reopen() {
  lay stubs || return; sleep 3 & game=$!
  start $game; wait $up && ! kill -0 $game 2> /dev/null && grep -qx "opened $dir/Survival-Prime-Evil.exe" "$dir/out"
}
rehearsal() {
  lay stubs && PRIME_EVIL_CHANNEL=rehearsal start $gone && wait $up &&
    grep -qx "opened $dir/runtime/electron.exe $dir/game" "$dir/out"
}
failed_launch() {
  lay stubs && rm -r "$dir/runtime" && PRIME_EVIL_CHANNEL=rehearsal start $gone &&
    answer "Open Survival-Prime-Evil.exe to resume the update" && wait $up && [ ! -s "$dir/out" ]
}

passed=0 failed=0
for case in bad_invocations missing_launcher reopen rehearsal failed_launch; do
  if $case; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $case"; fi
done
echo "$passed passed, $failed failed"
[ $failed = 0 ]

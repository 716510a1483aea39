#!/usr/bin/env bash
# bash run.sh test       build everything and run the tests (starts the stand-in servers and Xvfb)
# bash run.sh erpclient  start ErpClient with the stand-in servers (and Xvfb when no DISPLAY is set)
# bash run.sh updater    start AlraLiaUpdateAuto from ErpClient's folder (no arguments: the update window)
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/.stubs-run
OUT=$ROOT/ErpClient/bin/Debug
export MONO_IOMAP=all PATH=$ROOT/stubs/iexplore:$PATH ERP_IEXPLORE_LOG=${ERP_IEXPLORE_LOG:-$RUN/iexplore.log}
mkdir -p "$RUN/update"

start_servers() {
  if ! (exec 3<>/dev/tcp/127.0.0.1/55998) 2>/dev/null; then
    nohup python3 stubs/servers.py >> "$RUN/servers.log" 2>&1 &
    for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/8088) 2>/dev/null && break; sleep 0.2; done
  fi
  echo "stand-in servers: 127.0.0.1 (log $RUN/servers.log)"
}

start_display() {
  if [ -z "${DISPLAY:-}" ]; then
    export DISPLAY=:99
    if ! xdpyinfo -display :99 >/dev/null 2>&1; then
      rm -f /tmp/.X99-lock /tmp/.X11-unix/X99
      nohup Xvfb :99 -screen 0 1600x1000x24 -dpi 96 > "$RUN/xvfb.log" 2>&1 &
      for _ in $(seq 50); do xdpyinfo -display :99 >/dev/null 2>&1 && break; sleep 0.2; done
    fi
  fi
}

build() { dotnet build ErpClient.sln -nologo -v q; }

# Mono names a process after its runtime binary, so each program runs under a copy of the
# runtime named after it: the single-instance check and the updater find processes by name.
launcher() {
  mkdir -p "$RUN/launch"
  [ -x "$RUN/launch/$1" ] || cp "$(readlink -f "$(command -v mono)")" "$RUN/launch/$1"
  echo "$RUN/launch/$1"
}

case "${1:-}" in
  test)
    build
    start_servers
    start_display
    T=$ROOT/tests/bin/Debug
    PKGS=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
    cp -r "$PKGS/xunit.runner.console/2.9.3/tools/net472/." "$T/"
    cd "$T"
    rc=0
    mono xunit.console.exe ErpClient.Tests.dll -noshadow -parallel none -xml results.xml || rc=$?
    python3 -c "import xml.etree.ElementTree as E; a=E.parse('results.xml').getroot().find('assembly'); t,f,s=(int(a.get(k)) for k in ('total','failed','skipped')); print('%d passed, %d failed, %d skipped' % (t-f-s, f, s))" || rc=1
    exit $rc
    ;;
  erpclient)
    [ -f "$OUT/ErpClient.exe" ] || build
    start_servers
    start_display
    L=$(launcher ErpClient)
    cd "$OUT" && exec "$L" ErpClient.exe "${@:2}"
    ;;
  updater)
    [ -f "$OUT/AlraLiaUpdateAuto.exe" ] || build
    start_display
    L=$(launcher AlraLiaUpdateAuto)
    cd "$OUT" && exec "$L" AlraLiaUpdateAuto.exe "${@:2}"
    ;;
  *) sed -n '2,4p' "$0"; exit 2 ;;
esac

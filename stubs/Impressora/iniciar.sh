#!/bin/sh
# Stand-in for the receipt printers: a private CUPS server (Debian's cups) whose queues print through the backend
# "advanced" of this folder. Each job lands in OUT as <queue>-<job>.ps / .txt / .png. libgdiplus lets the code's own
# System.Drawing printing (PrintDocument) reach it; the Impressoras row names the queue in PortaImpressora.
# Needs: apt-get install cups libgdiplus ghostscript.
# Usage: iniciar.sh DIR OUT QUEUE...   then export CUPS_SERVER=DIR/cups.sock in the programs that print.
set -e
DIR=$1; OUT=$2; shift 2
AQUI=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$DIR/etc/ppd" "$DIR/spool/tmp" "$DIR/cache" "$DIR/state" "$DIR/log" "$DIR/lib/backend" "$DIR/lib/daemon" "$OUT"
chmod 1777 "$OUT"
install -m 755 "$AQUI/advanced" "$DIR/lib/backend/advanced"
ln -sf /usr/lib/cups/daemon/cups-exec "$DIR/lib/daemon/cups-exec"
cat > "$DIR/etc/cups-files.conf" <<CONF
ServerRoot $DIR/etc
ServerBin $DIR/lib
RequestRoot $DIR/spool
TempDir $DIR/spool/tmp
CacheDir $DIR/cache
StateDir $DIR/state
ErrorLog $DIR/log/error_log
AccessLog $DIR/log/access_log
PageLog $DIR/log/page_log
User lp
Group lp
SystemGroup root
CONF
cat > "$DIR/etc/cupsd.conf" <<CONF
Listen $DIR/cups.sock
LogLevel warn
WebInterface No
<Location />
  Order allow,deny
  Allow all
</Location>
CONF
if [ -f "$DIR/cupsd.pid" ] && kill "$(cat "$DIR/cupsd.pid")" 2>/dev/null; then
  while kill -0 "$(cat "$DIR/cupsd.pid")" 2>/dev/null; do sleep 0.1; done
fi
rm -f "$DIR/etc/printers.conf" "$DIR/etc/ppd/"*
cupsd -f -c "$DIR/etc/cupsd.conf" -s "$DIR/etc/cups-files.conf" & echo $! > "$DIR/cupsd.pid"
export CUPS_SERVER="$DIR/cups.sock"
i=0; until lpstat -r 2>/dev/null | grep -q "is running"; do i=$((i+1)); [ $i -gt 50 ] && { echo "cupsd did not start"; exit 1; }; sleep 0.2; done
for fila in "$@"; do lpadmin -p "$fila" -E -v "advanced://$OUT"; done

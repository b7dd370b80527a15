#!/usr/bin/env bash
# The one test command: prepares MariaDB on this machine (installing it when missing),
# writes the test settings file, builds the whole solution and runs every test.
# `bash test.sh --db-only` stops after the database is up and the settings file is written.
set -u
cd "$(dirname "$0")"
ROOT="$PWD"
export ADVANCED_SETTINGS="$ROOT/.build/Advanced.settings.json"
mkdir -p "$ROOT/.build"

if ! command -v mariadbd >/dev/null 2>&1; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi

# Server settings the code expects: table names as on Windows, a lenient sql_mode, triggers allowed.
cat > /etc/mysql/mariadb.conf.d/99-advanced.cnf <<'CNF'
[mysqld]
bind-address = 127.0.0.1
port = 3306
lower_case_table_names = 1
sql_mode = NO_ENGINE_SUBSTITUTION
log_bin_trust_function_creators = 1
character-set-server = utf8mb4
collation-server = utf8mb4_general_ci
CNF

# A server started before these settings were written (e.g. by the package install) is restarted with them.
if mariadb-admin ping --silent >/dev/null 2>&1 && [ "$(mariadb -uroot -N -e 'SELECT @@lower_case_table_names' 2>/dev/null)" != "1" ]; then
  mariadb-admin -uroot shutdown >/dev/null 2>&1; sleep 2
fi
if ! mariadb-admin ping --silent >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (setsid mariadbd --user=mysql --pid-file=/run/mysqld/advanced.pid >/tmp/advanced-mariadb.log 2>&1 &)
  for _ in $(seq 1 60); do mariadb-admin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi

mariadb -uroot <<'SQL'
CREATE USER IF NOT EXISTS 'advanced'@'localhost' IDENTIFIED BY 'advanced';
CREATE USER IF NOT EXISTS 'advanced'@'127.0.0.1' IDENTIFIED BY 'advanced';
GRANT ALL PRIVILEGES ON *.* TO 'advanced'@'localhost' WITH GRANT OPTION;
GRANT ALL PRIVILEGES ON *.* TO 'advanced'@'127.0.0.1' WITH GRANT OPTION;
FLUSH PRIVILEGES;
SQL

cat > "$ADVANCED_SETTINGS" <<JSON
{
  "Servidor": "127.0.0.1",
  "BancoDados": "advanced_test",
  "Usuario": "advanced",
  "Senha": "advanced",
  "URL_API_GERENCIADOR": "http://127.0.0.1:5082/v1",
  "URL_PORTAL_PEDIDOS": "http://127.0.0.1:5082",
  "URL_API_VELLAVIK": "http://127.0.0.1:5081",
  "URL_RECEITA_CNPJ": "http://127.0.0.1:5083/v1/cnpj",
  "URL_CEP": "http://127.0.0.1:5083/ws",
  "URL_CEP_REPUBLICA_VIRTUAL": "http://127.0.0.1:5083/web_cep.php",
    "UrlSefaz": "http://127.0.0.1:5099/",
  "SefazCSC": "1|CSC-TESTE"
}
JSON

[ "${1:-}" = "--db-only" ] && { echo "database ready; settings in $ADVANCED_SETTINGS"; exit 0; }

# Device stand-ins: the receipt printers are a private CUPS whose queues keep each page in .build/impressoes
# (stubs/Impressora); the Toledo scale driver P05.dll is built from stubs/P05 (weight in grams in $P05_PESO).
{ command -v cupsd && command -v gs && [ -e /usr/lib/libgdiplus.so ]; } >/dev/null 2>&1 || { apt-get update -qq &&
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq cups libgdiplus ghostscript >/dev/null; }
export ADVANCED_IMPRESSOES="$ROOT/.build/impressoes" CUPS_SERVER="$ROOT/.build/cups/cups.sock"
sh stubs/Impressora/iniciar.sh "$ROOT/.build/cups" "$ADVANCED_IMPRESSOES" Conferencia Cozinha Caixa Tickets Fiscal
mkdir -p .build/p05 && cc -shared -fPIC -o .build/p05/P05.dll stubs/P05/P05.c
export LD_LIBRARY_PATH="$ROOT/.build/p05${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" P05_PESO="$ROOT/.build/p05/peso.txt"

dotnet build Advanced.slnx -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }

rm -rf "$ROOT/.build/results"
dotnet test tests/Advanced.Tests/Advanced.Tests.csproj --no-build -nologo \
  --logger "trx;LogFileName=results.trx" --results-directory "$ROOT/.build/results"
status=$?
python3 - "$ROOT/.build/results/results.trx" <<'PY'
import sys, re
try:
    s = open(sys.argv[1], encoding="utf-8").read()
    c = re.search(r'<Counters [^>]*', s).group(0)
    get = lambda k: int(re.search(k + r'="(\d+)"', c).group(1))
    print(f"{get('passed')} passed, {get('failed') + get('error') + get('timeout') + get('aborted')} failed")
except Exception:
    print("0 passed, 1 failed")
PY
exit $status

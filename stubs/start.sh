#!/usr/bin/env bash
# Start of the program on this machine: the company server stand-in, a mail server
# (Debian's python3-aiosmtpd) and the host stand-in that runs the app. Typed commands are read
# from standard input.
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
export SAISIEFRAIS_SERVER_URL="${SAISIEFRAIS_SERVER_URL:-http://127.0.0.1:5080}"
export SAISIEFRAIS_SMTP_HOST="${SAISIEFRAIS_SMTP_HOST:-127.0.0.1}"
export SAISIEFRAIS_SMTP_PORT="${SAISIEFRAIS_SMTP_PORT:-2525}"
dotnet build "$root/SaisieFrais.sln" -nologo -v:q >&2
dotnet "$root/stubs/Server/bin/Debug/net10.0/SaisieFrais.Server.dll" --port "${SAISIEFRAIS_SERVER_URL##*:}" </dev/null >&2 &
server=$!
/usr/bin/python3 -m aiosmtpd -n -l "$SAISIEFRAIS_SMTP_HOST:$SAISIEFRAIS_SMTP_PORT" </dev/null >&2 &
mail=$!
trap 'kill $server $mail 2>/dev/null' EXIT
sleep 1
dotnet "$root/stubs/Host/bin/Debug/net10.0/Host.dll" "$@"

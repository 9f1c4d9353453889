#!/usr/bin/env bash
# Starts the whole here: the USC API and Discord stand-in, then the Valheim host stand-in with the plugin, reaching
# the stand-in through HTTPS_PROXY and trusting its certificate through SSL_CERT_FILE. Lines on standard input go to
# the host (see README). Settings: RUN_DIR (default run/), PORT (8787), USC_API_KEY, USC_SERVER.
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
run="$(mkdir -p "${RUN_DIR:-$root/run}/BepInEx/config" && cd "${RUN_DIR:-$root/run}" && pwd)"
port="${PORT:-8787}"
key="${USC_API_KEY:-local-api-key}"
server="${USC_SERVER:-6f1c2d3e-0000-4000-8000-000000000001}"
dotnet build "$root/stubs/Host/Host.csproj" -nologo -v q >&2
dotnet build "$root/stubs/Servers/Servers.csproj" -nologo -v q >&2

cfg="$run/BepInEx/config/WelriDor.UltimateServerControl.cfg"
[ -f "$cfg" ] || cat > "$cfg" <<CFG
[01 - General Settings]
01 - API Key = $key
02 - Servers = $server
03 - Seconds Between Requests = 2

[03.01 - Discord Webhook 1]
03 - Webhook URL = https://discord.com/api/webhooks/1/local
CFG

rm -f "$run/stand-in.pem"
dotnet "$root/stubs/Servers/bin/Debug/net10.0/Servers.dll" --key "$key" --servers "$server" --pem "$run/stand-in.pem" --port "$port" &
trap 'kill $! 2>/dev/null' EXIT
until [ -f "$run/stand-in.pem" ]; do sleep 0.2; done
cd "$run"
HTTPS_PROXY="http://127.0.0.1:$port" SSL_CERT_FILE="$run/stand-in.pem" \
  dotnet "$root/stubs/Host/bin/Debug/net10.0/Host.dll" BepInEx/config

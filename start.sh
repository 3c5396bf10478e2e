#!/bin/sh
# Builds and starts the launcher here with the stand-ins of stubs/: the pack server (with the Modrinth
# API's answers) on 127.0.0.1:8765, and Explorer and the WebView2 installer on the PATH.
# It needs an X display; on a machine without a screen: xvfb-run -a ./start.sh
set -e
root=$(cd "$(dirname "$0")" && pwd)
out="$root/src/ObvaVex/bin/Debug/net10.0"
dotnet build "$root/src/ObvaVex/ObvaVex.csproj" -v q -nologo -clp:ErrorsOnly
cat > "$out/ObvaVex.local.config" <<XML
<appSettings>
  <add key="PackInfoUri" value="http://127.0.0.1:8765/TestServer/SkyTest10.json" />
</appSettings>
XML
python3 -m http.server 8765 --bind 127.0.0.1 --directory "$root/stubs/PackServer" >/dev/null 2>&1 &
server=$!
trap 'kill $server' EXIT
mkdir -p "${XDG_CONFIG_HOME:-$HOME/.config}"
sleep 1
MODRINTH_API_URL=http://127.0.0.1:8765/v2/ PATH="$root/stubs/WindowsPrograms:$PATH" dotnet "$out/ObvaVex.dll"

#!/usr/bin/env bash
# A live classroom on this machine: the stand-in servers (UDI daemon, open service with the devices of
# classroom-devices.json, the edge box announced over mDNS and bound in the Garvifen cloud to the device's IoT id)
# and the program under Xvfb, whose Debug settings are pointed at the cloud stand-in first. Run it inside the
# private network namespace, where the mDNS traffic stays; the arguments go to the program:
#   ../shared/in-private-net bash stubs/StandInServers/live-classroom.sh [--toolkit]
set -euo pipefail
cd "$(dirname "$0")/../.."
dotnet build FenvaRix.sln -v q -nologo >/dev/null
# The secure WebSocket server's certificate, as the machine's provisioning would put it (never replacing one there):
# self-signed, with its key, under CertificateManager's path and password.
cert=/usr/share/Velsatec/security/ssl/certs/pc-server.pfx
if [ ! -e "$cert" ]; then
    pwd=$(sed -n 's/.*ServerPwd = "\(.*\)";/\1/p' CalleLio/HttpService/CertificateManager.cs)
    mkdir -p "$(dirname "$cert")"
    openssl req -x509 -newkey rsa:2048 -nodes -subj /CN=127.0.0.1 -days 365 -keyout "$cert.key" -out "$cert.crt" 2>/dev/null
    openssl pkcs12 -export -inkey "$cert.key" -in "$cert.crt" -passout "pass:$pwd" -out "$cert"
    rm "$cert.key" "$cert.crt"
fi
log=$(mktemp)
dotnet stubs/StandInServers/bin/Debug/net10.0/StandInServers.dll --udi --open-service \
    --open-service-devices=stubs/StandInServers/classroom-devices.json --open-service-iot-device-id=IOT-1 \
    --open-service-school-code=S1 --open-service-school-name=School --edge-box --edge-box-bind-pc=IOT-1 --mdns >"$log" &
trap 'kill $!' EXIT
until cloud=$(grep -o 'cloud stand-in on [^ ]*' "$log"); do sleep 0.5; done
cat "$log"
settings=~/.local/share/Velsatec/FenvaRix/Data/Configs.coin
mkdir -p "$(dirname "$settings")"
python3 - "$settings" "${cloud##* }" <<'PY'
import json, os, sys
path, cloud = sys.argv[1:]
settings = json.load(open(path)) if os.path.exists(path) else {}
settings.update({"Debug.UseTestEnvironment": True, "Debug.IsUseCustomGarvifenDeviceTestHost": True,
                 "Debug.CustomGarvifenDeviceTestHost": cloud, "Debug.IsServerCertificateDisabled": True})
json.dump(settings, open(path, "w"), indent=2)
PY
xvfb-run -a dotnet run --no-build --project FenvaRix -- "$@"

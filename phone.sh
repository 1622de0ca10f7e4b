#!/usr/bin/env bash
# Starts the settings app on the phone stand-in, with the device stand-in (a G2 or a GMiniR) listening on
# 127.0.0.1:7001 and bonded to the phone. Type the phone's commands (tap, type, back, allow, ..., quit).
# usage: ./phone.sh [g2|gminir]
set -euo pipefail
cd "$(dirname "$0")"
product=${1:-g2}
case "$product" in
  g2) name=AGBG2-BT-0001 ;;
  gminir) name=AGBGMR-BT-0001 ;;
  *) echo "usage: $0 [g2|gminir]" >&2; exit 2 ;;
esac

# The caster host names the app holds resolve to this machine.
for host in caster.ntrip-service.example ntrip-caster.example; do
  grep -q "[[:space:]]$host\$" /etc/hosts 2>/dev/null || echo "127.0.0.1 $host" >> /etc/hosts || true
done

dotnet build stubs/Phone -v q --nologo >/dev/null
dotnet build stubs/Device -v q --nologo >/dev/null
dotnet build 005_AidAgriBusGTools -v q --nologo >/dev/null

# The outside services' data: accounts (sign-in) and remote config (latest firmware versions); the phone is online.
export PHONE_ACCOUNTS=${PHONE_ACCOUNTS:-$PWD/stubs/Phone/accounts.example.txt}
export PHONE_REMOTE_CONFIG=${PHONE_REMOTE_CONFIG:-$PWD/stubs/Phone/remote-config.example.txt}
export PHONE_NETWORK=${PHONE_NETWORK:-on}

data=phone-data/$product
mkdir -p "$data"
cat > "$data/bluetooth.txt" <<SETTINGS
enabled on
$name 00:11:22:33:44:01 127.0.0.1:7001
SETTINGS

dotnet stubs/Device/bin/Debug/net10.0/Device.StandIn.dll --port 7001 --seed "stubs/Device/$product.seed.txt" \
  --stream stubs/Device/stream.example.txt > "$data/device.log" 2>&1 &
device=$!
trap 'kill -TERM $device 2>/dev/null || true' EXIT
echo "device stand-in: $product on 127.0.0.1:7001, log in $data/device.log"

dotnet stubs/Phone/bin/Debug/net10.0/Phone.dll 005_AidAgriBusGTools/bin/Debug/net10.0/AgriBusGTools.dll \
  --bluetooth "$data/bluetooth.txt" --data "$data"

#!/bin/sh
# Builds and starts the till (POS.exe under mono); "./pos.sh option" opens the options dialog.
# The registry of this run lives in run/registry (MONO_REGISTRY_PATH), where the install folder
# (the build output, which holds POSOption.xml) is recorded as an installer would.
set -e
cd "$(dirname "$0")"
dotnet build src/POS.csproj -nologo -v q >/dev/null
out="$PWD/src/bin/Debug/net48"
export MONO_REGISTRY_PATH="$PWD/run/registry" MONO_IOMAP=all
key="$MONO_REGISTRY_PATH/LocalMachine/software/business"
# The medicine edition (Version.txt saying medicine) has its own install folder run/medicine,
# whose POSOption.xml names the account Medicine.
med="$PWD/run/medicine"
if [ ! -f "$med/POSOption.xml" ]; then
	mkdir -p "$med"
	sed 's|<StringValue>Business</StringValue>|<StringValue>Medicine</StringValue>|' src/POSOption.xml > "$med/POSOption.xml"
fi
if [ ! -f "$key/values.xml" ] || ! grep -q "$med<" "$key/values.xml"; then
	mkdir -p "$key"
	printf '<values>\n<value name="SingleDir" type="string">%s</value>\n<value name="MedicineSingleDir" type="string">%s</value>\n</values>\n' "$out" "$med" > "$key/values.xml"
fi
cd "$out"
exec mono POS.exe "$@"

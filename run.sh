#!/bin/bash
# Dựng HospitalMedicine thành bundle gốc trong out/ rồi khởi động;
# "bash run.sh start": khởi động out/ như đang có, không dựng lại; "bash run.sh test": dựng rồi chạy các test.
set -e
cd "$(dirname "$0")"

# $1: thư mục bundle, $2: phiên bản (trống là phiên bản của project)
bundle() {
    dotnet build src/HospitalMedicine -c Release -o "bin/build/${1##*/}" ${2:+-p:Version=$2}
    rm -rf "$1" && mkdir -p "$1"
    mkbundle --simple --nodeps -o "$1/HospitalMedicine.exe" "bin/build/${1##*/}/HospitalMedicine.exe" --machine-config /etc/mono/4.5/machine.config --config /etc/mono/config
    cp "bin/build/${1##*/}"/{HosMed.Core.dll,DevExpress.StandIn.dll,HospitalMedicine.exe.config} "$1/"
}

[ "$1" = start ] || bundle out
if [ "$1" = test ]; then
    bundle bin/next 2.26.1212.1
    dotnet build tests -c Release
    xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Release/net48/tests.dll
elif [ -n "$DISPLAY" ]; then
    out/HospitalMedicine.exe
else
    xvfb-run -a out/HospitalMedicine.exe
fi

#!/usr/bin/env bash
# deps: installs what a new Debian machine lacks; build: the native stand-ins, Gdi32, the program
# and the tests; test: builds, then runs the tests under Xvfb; start: builds, then starts the program.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all

build() {
	mkdir -p stubs/native/bin
	gcc -shared -fPIC -O2 -Wall -o stubs/native/bin/libgdi32.so stubs/native/gdi32.c -lX11
	mkdir -p stubs/burn/bin
	gcc -O2 -Wall -o stubs/burn/bin/mkisofs.exe stubs/burn/mkisofs.c
	dotnet build tests/Tests.csproj -nologo -v q -clp:NoSummary
}

case "${1:-build}" in
	deps)
		apt-get update
		DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel libgdiplus xvfb xauth libx11-dev gcc genisoimage
		;;
	build)
		build
		;;
	test)
		build
		status=0
		rm -rf tests/bin/config
		XDG_CONFIG_HOME="$PWD/tests/bin/config" xvfb-run -a mono tests/bin/xunit.console.exe tests/bin/Tests.dll -noappdomain > tests/bin/result.txt 2>&1 || status=$?
		cat tests/bin/result.txt
		# xunit's summary "Total: T, Errors: E, Failed: F, Skipped: S" becomes "N passed, N failed".
		grep -oE 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+' tests/bin/result.txt | tail -1 |
			awk -F'[:,] *' '{ print $2 - $4 - $6 - $8 " passed, " $4 + $6 " failed" }'
		exit $status
		;;
	start)
		build
		# From the exe's folder, where the cmd.exe stand-in must be found.
		cd VirtualPhotoOrganizer/bin
		exec mono VirtualPhotoOrganizer.exe
		;;
esac

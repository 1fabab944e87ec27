#!/usr/bin/env bash
# Builds everything and runs all tests: the net10.0 suites with dotnet test, the net48 suites under Mono.
set -u
cd "$(dirname "$0")/.."

dotnet build Focuser.slnx -nologo -v minimal -clp:ErrorsOnly || { echo "0 passed, 1 failed"; exit 1; }

passed=0; failed=0; status=0
count() { # adds the passed/failed counts of one runner's summary
	local p f
	p=$(grep -oE "$1" <<<"$2" | grep -oE '[0-9]+' | awk '{s+=$1} END {print s+0}'); f=$(grep -oE "$3" <<<"$2" | grep -oE '[0-9]+' | awk '{s+=$1} END {print s+0}')
	passed=$((passed + ${p:-0})); failed=$((failed + ${f:-0}))
}

for suite in Foundations Logging Devices Controller ZeroMQ; do
	out=$(dotnet test "tests/$suite.Tests/$suite.Tests.csproj" --no-build -nologo 2>&1) || status=1
	echo "$out" | grep -E "error|Failed |Passed!|Failed!|\[FAIL\]" | grep -v "^\s*$" | head -40
	count 'Passed: +[0-9]+' "$out" 'Failed: +[0-9]+'
done

runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
for suite in Ascom InstallerUI; do
	for try in 1 2; do
		# A run still going after 5 minutes is stopped: SIGQUIT makes Mono print its threads, then it is
		# killed, the step it hung after and the project's frames are shown, and the suite runs once more.
		# The outer timeout stops an xvfb-run whose X server never came up.
		out=$(cd "artifacts/bin/$suite.Tests/debug" && timeout -k 30 400 xvfb-run -a timeout -s QUIT -k 30 300 mono "$runner" "$suite.Tests.dll" -noshadow -verbose 2>&1); rc=$?
		[ "$rc" -ne 124 ] && [ "$rc" -ne 137 ] && break
		echo "$suite.Tests hung (try $try) after: $(grep -E '\[(STARTING|FINISHED)\]|EXECUTION SUMMARY' <<<"$out" | tail -1)"
		grep -E '^"|^ +at (Dordetec|Dranetra|ASCOM|Ascom|InstallerUI)' <<<"$out" | head -60
		pkill -f "/ascom-tests-" || true
	done
	[ "$rc" -eq 0 ] || status=1
	echo "$out" | grep -E "\[FAIL\]|Total:" | head -40
	total=$(grep -oE 'Total: [0-9]+' <<<"$out" | grep -oE '[0-9]+'); bad=$(grep -oE '(Errors|Failed): [0-9]+' <<<"$out" | grep -oE '[0-9]+' | awk '{s+=$1} END {print s+0}')
	passed=$((passed + ${total:-0} - ${bad:-0})); failed=$((failed + ${bad:-0}))
done

echo "$passed passed, $failed failed"
[ "$status" -eq 0 ] && [ "$failed" -eq 0 ]

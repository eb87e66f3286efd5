#!/usr/bin/env bash
# Builds both programs, their stand-ins and the tests, then runs the tests under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build ObleZo.slnx -c Release -nologo -v q
export MONO_IOMAP=all
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
rc=0
xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" bin/ObleZo.Tests.dll -xml bin/test-results.xml -noshadow || rc=$?
python3 - <<'PY'
import xml.etree.ElementTree as E
a = E.parse("bin/test-results.xml").getroot().find("assembly")
print(f"{a.get('passed')} passed, {int(a.get('failed')) + int(a.get('errors', 0))} failed")
PY
exit $rc

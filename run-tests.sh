#!/bin/bash
# Builds the whole solution (C# parts, C stand-ins) and runs every test under Mono, forms under Xvfb.
set -e
cd "$(dirname "$0")"
dotnet build Handheld.slnx -nologo -v q
export MONO_IOMAP=all
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: *//')
status=0
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" bin/Tests.dll \
    -parallel none -noshadow -xml bin/test-results.xml || status=$?
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse("bin/test-results.xml").getroot().find("assembly")
print("%s passed, %s failed, %s skipped" % (a.get("passed"), a.get("failed"), a.get("skipped")))
PY
exit $status

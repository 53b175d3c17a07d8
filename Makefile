# Builds NetUse with its stand-ins (make), runs every test (make test), starts NetUse (make run).
STUBS := stubs/win32
LIBS := $(STUBS)/libmpr.so $(STUBS)/libkernel32.so $(STUBS)/libAdvapi32.so $(STUBS)/libole32.so $(STUBS)/NetUse
XUNIT := $(or $(NUGET_PACKAGES),$(HOME)/.nuget/packages)/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe
# Mono finds the Windows stand-ins, ole32 among them, through LD_LIBRARY_PATH; its own config
# sends kernel32.dll into the runtime itself, so a copy of it sends kernel32.dll to the stand-in.
export LD_LIBRARY_PATH := $(CURDIR)/$(STUBS):$(LD_LIBRARY_PATH)
export MONO_CONFIG := $(CURDIR)/$(STUBS)/mono.config
# On Windows the HKCU Run key always exists; Mono's registry has it only once it is made.
RUN_KEY = mkdir -p $$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run

all: $(LIBS) $(STUBS)/mono.config
	dotnet build NetUse.slnx -nologo -v q

$(STUBS)/NetUse: $(STUBS)/NetUse.c
	gcc -O2 -Wall -o $@ $< $$(pkg-config --libs mono-2)

$(STUBS)/mono.config: /etc/mono/config
	sed 's|</configuration>|\t<dllmap dll="kernel32.dll" target="libkernel32.so"/>\n&|' $< > $@

$(STUBS)/lib%.so: $(STUBS)/%.c
	gcc -shared -fPIC -O2 -Wall -o $@ $<

# The tests run with a home of their own, so that they leave the user's settings alone.
test: all
	export HOME=$$(mktemp -d) && $(RUN_KEY) && xvfb-run -a -s "-screen 0 1280x1024x24 -noreset" mono $(XUNIT) tests/NetUse.Tests/bin/Debug/net48/NetUse.Tests.dll -noappdomain -parallel none

run: all
	$(RUN_KEY) && $(STUBS)/NetUse src/NetUse/bin/Debug/net48/NetUse.exe

.PHONY: all test run

# Builds the launcher, its stand-ins and its tests, and puts the stand-ins for the child programs,
# wininet.dll and winhttp.dll beside the launcher (the run folder) and beside the tests.
RUN = src/bin/Debug/net48
TESTS = tests/bin/Debug/net48
CHILD = stubs/ChildProgram/bin/Debug/net48/ChildProgram.exe

all:
	dotnet build tests/LicenseManager.Tests.csproj
	dotnet build stubs/ChildProgram/ChildProgram.csproj
	dotnet build stubs/LicenseCenter/LicenseCenter.csproj
	for dir in $(RUN) $(TESTS); do \
	  mkdir -p $$dir/Driver && \
	  cp $(CHILD) $$dir/LicenseManagerMain.exe && \
	  cp $(CHILD) $$dir/Driver/haspdinst.exe && \
	  gcc -shared -fPIC -o $$dir/libwininet.so stubs/wininet/wininet.c && \
	  gcc -shared -fPIC -o $$dir/libwinhttp.so stubs/winhttp/winhttp.c -lproxy || exit 1; \
	done

test: all
	MONO_IOMAP=all mono $(TESTS)/LicenseManager.Tests.exe

.PHONY: all test

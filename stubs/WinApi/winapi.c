/*
 * Stand-in for the Windows calls of LornelixPlus's ControlPC: user32 (LockWorkStation,
 * ExitWindowsEx), advapi32 (OpenProcessToken, LookupPrivilegeValue, AdjustTokenPrivileges) and
 * kernel32 (GetCurrentProcess). Mono reaches it through the dllmap in LornelixPlus.dll.config.
 * It records what it was asked, one line per call, and does not act on this machine: lines go to
 * the file named by WINAPI_STUB_LOG (appended), or to stderr when that is unset.
 * Built by LornelixPlus/LornelixPlus.csproj: gcc -shared -fPIC -o libwinapi.so winapi.c
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <stdarg.h>

#define SE_PRIVILEGE_ENABLED 0x00000002
#define SE_SHUTDOWN_LUID 19 /* the LUID Windows gives SeShutdownPrivilege */
#define EWX_SHUTDOWN 0x00000001
#define EWX_REBOOT 0x00000002
#define EWX_FORCE 0x00000004
#define EWX_POWEROFF 0x00000008
#define EWX_FORCEIFHUNG 0x00000010

/* TOKEN_PRIVILEGES with one entry: Count, LUID (8 bytes), Attributes, packed. */
#pragma pack(push, 1)
typedef struct {
	int32_t count;
	int64_t luid;
	int32_t attr;
} token_privileges1;
#pragma pack(pop)

static int token_opened;       /* OpenProcessToken handed out the token */
static int shutdown_enabled;   /* SeShutdownPrivilege was enabled on it */

static void record(const char *fmt, ...)
{
	const char *path = getenv("WINAPI_STUB_LOG");
	FILE *f = path && *path ? fopen(path, "a") : NULL;
	FILE *out = f ? f : stderr;
	va_list ap;
	va_start(ap, fmt);
	vfprintf(out, fmt, ap);
	va_end(ap);
	fputc('\n', out);
	if (f)
		fclose(f);
	else
		fflush(stderr);
}

void LockWorkStation(void)
{
	record("LockWorkStation");
}

intptr_t GetCurrentProcess(void)
{
	return -1; /* the pseudo handle of the calling process */
}

int OpenProcessToken(intptr_t process, int access, intptr_t *token)
{
	if (process != -1 || token == NULL)
		return 0;
	*token = 0x1000;
	token_opened = 1;
	shutdown_enabled = 0;
	record("OpenProcessToken access=0x%02x", access);
	return 1;
}

int LookupPrivilegeValueA(const char *host, const char *name, int64_t *luid)
{
	if (name == NULL || luid == NULL || strcmp(name, "SeShutdownPrivilege") != 0)
		return 0;
	*luid = SE_SHUTDOWN_LUID;
	return 1;
}

int AdjustTokenPrivileges(intptr_t token, int disable_all, token_privileges1 *state, int len, void *prev, void *prev_len)
{
	if (!token_opened || token != 0x1000 || state == NULL)
		return 0;
	if (!disable_all && state->count == 1 && state->luid == SE_SHUTDOWN_LUID)
		shutdown_enabled = (state->attr & SE_PRIVILEGE_ENABLED) != 0;
	record("AdjustTokenPrivileges luid=%ld attr=0x%x", (long)state->luid, state->attr);
	return 1;
}

int ExitWindowsEx(int flags, int reason)
{
	char names[128] = "";
	int what = flags & (EWX_SHUTDOWN | EWX_REBOOT | EWX_POWEROFF);
	strcat(names, what == 0 ? "EWX_LOGOFF" : "");
	if (flags & EWX_SHUTDOWN) strcat(names, "EWX_SHUTDOWN|");
	if (flags & EWX_REBOOT) strcat(names, "EWX_REBOOT|");
	if (flags & EWX_POWEROFF) strcat(names, "EWX_POWEROFF|");
	if (what != 0) names[strlen(names) - 1] = 0;
	if (flags & EWX_FORCE) strcat(names, "|EWX_FORCE");
	if (flags & EWX_FORCEIFHUNG) strcat(names, "|EWX_FORCEIFHUNG");
	/* Shutting down or restarting needs SeShutdownPrivilege; logging off does not. */
	if (what != 0 && !shutdown_enabled) {
		record("ExitWindowsEx %s flags=0x%02x reason=%d refused: privilege not held", names, flags, reason);
		return 0;
	}
	record("ExitWindowsEx %s flags=0x%02x reason=%d", names, flags, reason);
	return 1;
}

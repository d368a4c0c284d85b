/* Stand-in for rapi.dll, ActiveSync's remote API, which exists only on Windows. Mono finds it as
 * librapi.so (on LD_LIBRARY_PATH) for LormeFen's DllImport("rapi.dll"). The Windows CE unit's
 * file system is the folder that CE_DEVICE_ROOT names, the same one the managed RAPI stand-in
 * uses; the unit is there when the folder is. CeRapiInvoke of PANStartRemotingClient and
 * PANStartScanningClient, and CeCreateProcess, start the unit stand-in, whose command line
 * CE_UNIT_CLIENT gives. Strings arrive as UTF-16, as Mono marshals CharSet.Unicode.
 * CeRapiInitEx hands back the handle of a System.Threading.ManualResetEvent, made through Mono's
 * embedding API in the running process, so LormeFen can wait on it. As with ActiveSync, the event
 * is signalled when a unit is attached and stays unsignalled when none is. */
#define _GNU_SOURCE
#include <dirent.h>
#include <fnmatch.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>
#include <mono/jit/jit.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/class.h>
#include <mono/metadata/object.h>
#include <mono/metadata/threads.h>

#define MAX_HANDLES 64
#define INVALID ((void *)(intptr_t)-1)

static FILE *files[MAX_HANDLES];
static struct { DIR *dir; char path[1024]; char pattern[256]; } finds[MAX_HANDLES];

static void to_utf8(const uint16_t *in, char *out, size_t size)
{
	size_t n = 0;
	for (; in && *in && n + 4 < size; in++) {
		unsigned c = *in;
		if (c < 0x80) out[n++] = (char)c;
		else if (c < 0x800) { out[n++] = 0xC0 | (c >> 6); out[n++] = 0x80 | (c & 0x3F); }
		else { out[n++] = 0xE0 | (c >> 12); out[n++] = 0x80 | ((c >> 6) & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
	}
	out[n] = 0;
}

/* A unit path such as "\Storage Card\a.dat" names CE_DEVICE_ROOT/Storage Card/a.dat; its parts
 * match case-insensitively, as on the unit. */
static int local_path(const uint16_t *device, char *out, size_t size)
{
	char path[1024], *part, *save;
	const char *root = getenv("CE_DEVICE_ROOT");
	if (!root) return 0;
	to_utf8(device, path, sizeof path);
	snprintf(out, size, "%s", root);
	for (part = strtok_r(path, "\\/", &save); part; part = strtok_r(NULL, "\\/", &save)) {
		DIR *dir = opendir(out);
		struct dirent *entry;
		char found[256];
		snprintf(found, sizeof found, "%s", part);
		if (dir) {
			while ((entry = readdir(dir)))
				if (strcasecmp(entry->d_name, part) == 0) { snprintf(found, sizeof found, "%s", entry->d_name); break; }
			closedir(dir);
		}
		strncat(out, "/", size - strlen(out) - 1);
		strncat(out, found, size - strlen(out) - 1);
	}
	return 1;
}

static void start_unit(const char *arguments)
{
	const char *client = getenv("CE_UNIT_CLIENT");
	char command[4096];
	if (!client) return;
	snprintf(command, sizeof command, "%s %s &", client, arguments);
	if (system(command) != 0) fprintf(stderr, "rapi: could not start %s\n", client);
}

static int unit_present(void)
{
	struct stat st;
	const char *root = getenv("CE_DEVICE_ROOT");
	return root && stat(root, &st) == 0 && S_ISDIR(st.st_mode);
}

uint32_t CeRapiInitEx(void *init)
{
	MonoDomain *domain = mono_get_root_domain();
	MonoClass *event_class, *wait_class;
	MonoObject *event, *handle;
	mono_bool initial = unit_present();
	void *args[1] = { &initial };
	void *native;

	mono_thread_attach(domain);
	event_class = mono_class_from_name(mono_get_corlib(), "System.Threading", "ManualResetEvent");
	wait_class = mono_class_from_name(mono_get_corlib(), "System.Threading", "WaitHandle");
	event = mono_object_new(domain, event_class);
	mono_runtime_invoke(mono_class_get_method_from_name(event_class, ".ctor", 1), event, args, NULL);
	mono_gchandle_new(event, 0);
	handle = mono_runtime_invoke(mono_class_get_method_from_name(wait_class, "get_Handle", 0), event, NULL, NULL);
	native = *(void **)mono_object_unbox(handle);
	/* heRapiInit lies at offset 4; on 64-bit the struct's later field overlaps it. */
	memcpy((char *)init + 4, &native, sizeof native);
	return 0;
}

int CeRapiInit(void) { return unit_present() ? 0 : 0x80004005; }
int CeRapiUninit(void) { return 0; }

int32_t CeRapiInvoke(const uint16_t *dll, const uint16_t *function, uint32_t cbInput, void *input,
	uint32_t *cbOutput, void **output, void *stream, uint32_t reserved)
{
	char name[256];
	to_utf8(function, name, sizeof name);
	*cbOutput = 0;
	*output = NULL;
	if (strcmp(name, "PANStartRemotingClient") == 0) start_unit("");
	else if (strcmp(name, "PANStartScanningClient") == 0) start_unit("--scanning");
	else return 0x80004005;
	return 0;
}

int32_t CeCreateProcess(const uint16_t *image, const uint16_t *cmdline, void *a, void *b, int c, int d,
	void *e, void *f, void *g, void *info)
{
	char name[1024], line[1024], arguments[2200];
	to_utf8(image, name, sizeof name);
	to_utf8(cmdline, line, sizeof line);
	snprintf(arguments, sizeof arguments, "--process '%s' '%s'", name, line);
	start_unit(arguments);
	return 1;
}

void *CeCreateFile(const uint16_t *name, uint32_t access, int share, int security, int disposition, int flags, int templ)
{
	char path[1024];
	int i;
	if (!local_path(name, path, sizeof path)) return INVALID;
	for (i = 0; i < MAX_HANDLES; i++)
		if (!files[i]) {
			files[i] = fopen(path, "rb");
			return files[i] ? (void *)(intptr_t)(i + 1) : INVALID;
		}
	return INVALID;
}

int CeReadFile(void *handle, uint8_t *buffer, int count, int *read, int overlapped)
{
	intptr_t i = (intptr_t)handle - 1;
	if (i < 0 || i >= MAX_HANDLES || !files[i]) return 0;
	*read = (int)fread(buffer, 1, count, files[i]);
	return !ferror(files[i]);
}

int CeCloseHandle(void *handle)
{
	intptr_t i = (intptr_t)handle - 1;
	if (i < 0 || i >= MAX_HANDLES || !files[i]) return 0;
	fclose(files[i]);
	files[i] = NULL;
	return 1;
}

/* CE_FIND_DATA: attributes, three FILETIMEs, size high and low, OID, then 260 UTF-16 chars. */
static int next_match(int i, uint8_t *data)
{
	struct dirent *entry;
	while ((entry = readdir(finds[i].dir))) {
		char full[1300];
		struct stat st;
		int32_t attributes, size;
		uint16_t *name = (uint16_t *)(data + 40);
		size_t k;
		if (!strcmp(entry->d_name, ".") || !strcmp(entry->d_name, "..") || fnmatch(finds[i].pattern, entry->d_name, FNM_CASEFOLD))
			continue;
		snprintf(full, sizeof full, "%s/%s", finds[i].path, entry->d_name);
		if (stat(full, &st) != 0) continue;
		memset(data, 0, 40 + 520);
		attributes = S_ISDIR(st.st_mode) ? 0x10 : 0x80;
		size = (int32_t)st.st_size;
		memcpy(data, &attributes, 4);
		memcpy(data + 32, &size, 4);
		for (k = 0; k < 259 && entry->d_name[k]; k++) name[k] = (uint8_t)entry->d_name[k];
		return 1;
	}
	return 0;
}

void *CeFindFirstFile(const uint16_t *pattern, uint8_t *data)
{
	char path[1024], *slash;
	int i;
	if (!local_path(pattern, path, sizeof path)) return INVALID;
	slash = strrchr(path, '/');
	for (i = 0; i < MAX_HANDLES && finds[i].dir; i++);
	if (i == MAX_HANDLES || !slash) return INVALID;
	snprintf(finds[i].pattern, sizeof finds[i].pattern, "%s", slash + 1);
	*slash = 0;
	snprintf(finds[i].path, sizeof finds[i].path, "%s", path);
	finds[i].dir = opendir(path);
	if (!finds[i].dir) return INVALID;
	if (!next_match(i, data)) { closedir(finds[i].dir); finds[i].dir = NULL; return INVALID; }
	return (void *)(intptr_t)(i + 1);
}

int CeFindNextFile(void *handle, uint8_t *data)
{
	intptr_t i = (intptr_t)handle - 1;
	return i >= 0 && i < MAX_HANDLES && finds[i].dir && next_match(i, data);
}

int CeFindClose(void *handle)
{
	intptr_t i = (intptr_t)handle - 1;
	if (i < 0 || i >= MAX_HANDLES || !finds[i].dir) return 0;
	closedir(finds[i].dir);
	finds[i].dir = NULL;
	return 1;
}

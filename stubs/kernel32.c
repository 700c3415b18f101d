/*
 * Stand-in for the Windows DLL KERNEL32.dll, for Linux: only the members that the library calls.
 * Mono reaches it through the dllmap in talraNia.Video.FFMPEG.dll.config.
 */
#include <stdint.h>
#include <sys/random.h>
#include <time.h>

static uintptr_t secret;

/* The secret is chosen once per process, when the library is loaded. */
__attribute__((constructor)) static void choose_secret(void)
{
	while (secret == 0 && getrandom(&secret, sizeof secret, 0) != sizeof secret)
		;
}

/* Milliseconds since boot, wrapping at 32 bits. */
uint32_t GetTickCount(void)
{
	struct timespec now;
	clock_gettime(CLOCK_BOOTTIME, &now);
	return (uint32_t)((uint64_t)now.tv_sec * 1000u + (uint64_t)now.tv_nsec / 1000000u);
}

void *EncodePointer(void *ptr)
{
	return (void *)((uintptr_t)ptr ^ secret);
}

void *DecodePointer(void *ptr)
{
	return (void *)((uintptr_t)ptr ^ secret);
}

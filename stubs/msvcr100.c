/*
 * Stand-in for the Windows C runtime MSVCR100.dll, for Linux: only the members that the library
 * calls. memmove and calloc are the C library's own; the dllmap in
 * talraNia.Video.FFMPEG.dll.config sends them there.
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>

/* std::exception and the exceptions that begin the same way. */
struct exception {
	void *vtable;
	char *what;
	unsigned char owns_what;
};

/* std::locale::facet. */
struct facet {
	void *vtable;
	size_t refs;
};

void *AllocateMemory(size_t size)
{
	return malloc(size);
}

void *new(size_t size)
{
	return malloc(size);
}

void FreeMemory(void *ptr)
{
	free(ptr);
}

void delete(void *ptr)
{
	free(ptr);
}

/*
 * The digits of value in radix 2 to 36 into buf, which holds size bytes with the terminator.
 * '-' is written only in radix 10; other radices show the value's bits unsigned. A bad radix or
 * size leaves buf empty and returns EINVAL, or ERANGE when the digits don't fit.
 */
int _itoa_s(int value, char *buf, size_t size, int radix)
{
	char digits[33];
	size_t count = 0, at = 0;
	unsigned int rest = (radix == 10 && value < 0) ? 0u - (unsigned int)value : (unsigned int)value;

	if (buf == NULL || size == 0)
		return EINVAL;
	buf[0] = '\0';
	if (radix < 2 || radix > 36)
		return EINVAL;
	do {
		digits[count++] = "0123456789abcdefghijklmnopqrstuvwxyz"[rest % radix];
		rest /= radix;
	} while (rest != 0);
	if (radix == 10 && value < 0)
		digits[count++] = '-';
	if (count + 1 > size)
		return ERANGE;
	while (count > 0)
		buf[at++] = digits[--count];
	buf[at] = '\0';
	return 0;
}

/* The C runtime's exit work that this library owes: the C streams are flushed. */
void _cexit(void)
{
	fflush(NULL);
}

void FacetIncref(struct facet *facet)
{
	facet->refs++;
}

/* Frees the what-string where the object owns it. */
void ExceptionDestroy(struct exception *self)
{
	if (self->owns_what) {
		free(self->what);
		self->what = NULL;
		self->owns_what = 0;
	}
}

/* std::exception_ptr: both of its pointers are copied. */
void __ExceptionPtrCopy(void *dest, const void *src)
{
	((void **)dest)[0] = ((void *const *)src)[0];
	((void **)dest)[1] = ((void *const *)src)[1];
}

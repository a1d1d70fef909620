/*
 * Device stand-in helper (not part of the program): loaded with LD_PRELOAD into mono so that
 * System.IO.Ports.SerialPort.Open works on the pseudo-terminal of the instrument stand-in
 * (instrument.py). A pseudo-terminal refuses the modem-control ioctls with ENOTTY; here they
 * succeed instead, and TIOCMGET reports no lines set. Every other call goes to the real ioctl.
 * Build: gcc -shared -fPIC -o ptyioctl.so ptyioctl.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int result;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	result = real_ioctl(fd, request, arg);
	if (result == -1 && errno == ENOTTY && (request == TIOCMBIS || request == TIOCMBIC
			|| request == TIOCMGET || request == TIOCMSET)) {
		if (request == TIOCMGET)
			*(int *)arg = 0;
		result = 0;
	}
	return result;
}

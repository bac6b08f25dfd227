/* Stand-in for Windows' Kernel32.dll under Mono: only QueryPerformanceCounter, which
   Calculator reads once to seed its random numbers, filled from a monotonic clock. */
#include <stdint.h>
#include <time.h>

int QueryPerformanceCounter(int64_t *count)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	*count = (int64_t)ts.tv_sec * 1000000000 + ts.tv_nsec;
	return 1;
}

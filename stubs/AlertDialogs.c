/* Stand-in for the native AlertDialogs library that shows macOS alert boxes: each box is written
 * to stderr as its kind, message and informative text. */
#include <stdio.h>

static void show(const char *kind, const char *message, const char *informativeText)
{
	fprintf(stderr, "[%s] %s: %s\n", kind, message, informativeText);
	fflush(stderr);
}

void showWarningDialog(const char *message, const char *informativeText) { show("warning", message, informativeText); }
void showInformationalDialog(const char *message, const char *informativeText) { show("information", message, informativeText); }
void showCriticalDialog(const char *message, const char *informativeText) { show("critical", message, informativeText); }

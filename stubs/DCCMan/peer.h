/* Shared by the stand-ins for tos_api.dll and kmp_client_api.dll: each call goes as one text line
   over the pipe handle that the caller gives (under Mono, the connected socket's file descriptor)
   to the DCCMan stand-in, which answers with one line. */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

static int peer_call(intptr_t pipe, char *reply, size_t size, const char *format, ...)
{
    char call[512];
    size_t n = 0;
    va_list args;
    va_start(args, format);
    vsnprintf(call, sizeof call - 1, format, args);
    va_end(args);
    strcat(call, "\n");
    if (write((int)pipe, call, strlen(call)) < 0) return 0;
    while (n + 1 < size && read((int)pipe, reply + n, 1) == 1 && reply[n] != '\n') n++;
    reply[n] = '\0';
    return n > 0;
}

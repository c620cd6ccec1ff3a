/* Stand-in for kmp_client_api.dll, the peer messages: GetMessageFromPeer takes the oldest message
   that waits at the DCCMan stand-in. Built as libkmp_client_api.so, which Mono loads for
   DllImport("kmp_client_api.dll"). */
#include "peer.h"

/* Fills in the sender, service code, data bytes and their length, and returns the number of
   messages that waited; with none it returns 0 and leaves its outputs as they were. */
int GetMessageFromPeer(char *from, uint32_t *code, uint8_t *data, uint32_t *length, intptr_t pipe)
{
    char reply[1024], sender[255];
    int count, used;
    unsigned int service, value;
    char *next;
    uint32_t n = 0;
    if (!peer_call(pipe, reply, sizeof reply, "GetMessage")
        || sscanf(reply, "%d %254s %u%n", &count, sender, &service, &used) < 3) return 0;
    strcpy(from, sender);
    *code = service;
    for (next = reply + used; sscanf(next, "%u%n", &value, &used) == 1; next += used) data[n++] = (uint8_t)value;
    *length = n;
    return count;
}

/* Stand-in for tos_api.dll, the DCC calls of the layout: each is carried out by the DCCMan
   stand-in at the other end of the pipe. Built as libtos_api.so, which Mono loads for
   DllImport("tos_api.dll"). */
#include "peer.h"

int TOS_InitDCC(const char *port, intptr_t pipe)
{
    char reply[16];
    return peer_call(pipe, reply, sizeof reply, "InitDCC %s", port);
}

int TOS_SetTrainSpeedDCC(uint32_t train, uint32_t speed, uint8_t direction, intptr_t pipe)
{
    char reply[16];
    return peer_call(pipe, reply, sizeof reply, "SetTrainSpeedDCC %u %u %u", train, speed, direction);
}

int TOS_SetTurnout(uint32_t address, uint8_t value, intptr_t pipe)
{
    char reply[16];
    return peer_call(pipe, reply, sizeof reply, "SetTurnout %u %u", address, value);
}

int TOS_ReadAIU(uint32_t address, uint32_t input, intptr_t pipe)
{
    char reply[16];
    return peer_call(pipe, reply, sizeof reply, "ReadAIU %u %u", address, input);
}

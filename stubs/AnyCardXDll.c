/*
 * Stand-in for the ultrasonic acquisition card and its native driver AnyCardXDll.dll,
 * which can't be had here. It is not the card: it keeps the settings that
 * CardInterface.cs sends and builds each packet from them, with one reflector at 10 us.
 * Built with gcc -shared -fPIC into AnyCardXDll.dll (see AnyCardXDll.targets).
 */
#include <arpa/inet.h>
#include <math.h>
#include <stdint.h>
#include <string.h>

#define CHANNELS 6
#define GATES 6
#define ENCODERS 2
#define GROUPS 8
#define SAMPLES 1000
#define REFLECTOR_US 10.0

#pragma pack(push, 4)
/* CardInterface.Data_Head_Info, 128 bytes */
typedef struct
{
    uint8_t StartMark, CardID, CardNumber, CardType;
    uint32_t FrameIndex;
    uint16_t ChannelIndex, BeamIndex, PartIndex, ProtocolVer;
    uint32_t ChipVer;
    uint8_t NetSpeed, SysTimer[3];
    uint32_t packetCnt;
    uint8_t resBytes1;
    uint8_t GateAState;
    uint16_t GateAData;
    uint32_t GateALoc;
    uint8_t resBytes3;
    uint8_t GateBState;
    uint16_t GateBData;
    uint32_t GateBSite;
    uint8_t resBytes5;
    uint8_t GateCState;
    uint16_t GateCData;
    uint32_t GateCSite;
    uint32_t encodeX0, encodeY0;
    uint8_t fsmWarn, captureWarn, resBytes7, magicId1, resBytes8;
    uint8_t GateDState;
    uint16_t GateDData;
    uint32_t GateDSite;
    uint8_t resBytes9;
    uint8_t GateEState;
    uint16_t GateEData;
    uint32_t GateESite;
    uint8_t resBytes11;
    uint8_t GateFState;
    uint16_t GateFData;
    uint32_t GateFSite;
    uint32_t encodez0, encodet0, regGlobal, regCroup, regSweep, regConfig, regTGC, paramAddrData, flashAddrData;
    uint16_t chipRdData;
    uint8_t resBytes16, magicId2;
} head_info;

/* CardInterface.NetAcqData, 1128 bytes */
typedef struct
{
    head_info head;
    uint8_t samples[SAMPLES];
} acq_packet;
#pragma pack(pop)

_Static_assert(sizeof(acq_packet) == 1128, "a packet is CardInterface.NetAcqData, 1128 bytes");

typedef struct
{
    double start, range;
} window;

static struct
{
    int open, acq, next_channel;
    uint32_t frame, packets;
    int pulser[CHANNELS];
    window sampling[CHANNELS], compensate[CHANNELS], gate[CHANNELS][GATES];
    double gain[CHANNELS], compensate_gain[CHANNELS];
    int encode_mode[ENCODERS], encode_step[ENCODERS], encode_reversed[ENCODERS];
    int32_t encode_count[ENCODERS];
    int beams[GROUPS], elements[GROUPS], apertures[GROUPS];
    acq_packet packet;
} card;

static int channel_ok(int channel) { return channel >= 0 && channel < CHANNELS; }
static int group_ok(int group) { return group >= 0 && group < GROUPS; }
static int holds(window w, double us) { return w.start <= us && us < w.start + w.range; }

void AnyCardX_Start(void)
{
    memset(&card, 0, sizeof card);
    card.open = 1;
    card.pulser[0] = 1;
    for (int ch = 0; ch < CHANNELS; ch++)
        card.sampling[ch].range = 20.0;
    for (int e = 0; e < ENCODERS; e++)
        card.encode_step[e] = 1;
    for (int g = 0; g < GROUPS; g++)
        card.beams[g] = 1;
}

void AnyCardX_Stop(void) { card.open = 0; }
void AnyCardX_SetIsAcq(int isAcq) { card.acq = isAcq != 0; }
void AnyCardX_ResetFifo(void) { card.frame = 0; }

/* Settings that change nothing in the packets */
void AnyCardX_PRF(int value) { (void)value; }
void AnyCardX_SetDampIndex(int value) { (void)value; }
void AnyCardX_SetVoltage(int value) { (void)value; }
void AnyCardX_setDataSwitch(int value) { (void)value; }
void AnyCardX_setGroupMax(int value) { (void)value; }
void AnyCardX_setBeamMax(int value) { (void)value; }
void AnyCardX_SetTriggerMode(int channel, int value) { (void)channel; (void)value; }
void AnyCardX_SetWaveDetectMode(int channel, int value) { (void)channel; (void)value; }
void AnyCardX_SetPulseReciveMode(int channel, int value) { (void)channel; (void)value; }
void AnyCardX_SetFilterIndex(int channel, int value) { (void)channel; (void)value; }
void AnyCardX_SetAverageIndex(int channel, int value) { (void)channel; (void)value; }
void AnyCardX_SetEnvelope(int channel, int value) { (void)channel; (void)value; }
void AnyCardX_SetPluseWidth(int channel, double value) { (void)channel; (void)value; }
void AnyCardX_setSignalSrcMode(int channel, int value) { (void)channel; (void)value; }
void AnyCardX_SetEncodeReset(int encoder, int value) { (void)encoder; (void)value; }
void AnyCardX_SetGateMode(int channel, int gate, int value) { (void)channel; (void)gate; (void)value; }
void AnyCardX_SetGateValue(int channel, int gate, int value) { (void)channel; (void)gate; (void)value; }
void AnyCardX_SetGateSync(int channel, int gate, int value) { (void)channel; (void)gate; (void)value; }

/* Pulser, receiver and sampling window */
void AnyCardX_SetTxPulseSwitch(int channel, int value)
{
    if (channel_ok(channel))
        card.pulser[channel] = value != 0;
}

void AnyCardX_SetGain(int channel, double value)
{
    if (channel_ok(channel))
        card.gain[channel] = value;
}

int AnyCardX_SetTimeStart(int channel, double value)
{
    if (!channel_ok(channel))
        return -1;
    if (value < 0)
        return 0;
    card.sampling[channel].start = value;
    return 1;
}

int AnyCardX_SetTimeRange(int channel, double value)
{
    if (!channel_ok(channel))
        return -1;
    if (value <= 0)
        return 0;
    card.sampling[channel].range = value;
    return 1;
}

/* Gates A-F */
static window *gate_at(int channel, int gate)
{
    return channel_ok(channel) && gate >= 0 && gate < GATES ? &card.gate[channel][gate] : NULL;
}

void AnyCardX_SetGateStart(int channel, int gate, double value)
{
    window *w = gate_at(channel, gate);
    if (w)
        w->start = value;
}

void AnyCardX_SetGateRange(int channel, int gate, double value)
{
    window *w = gate_at(channel, gate);
    if (w)
        w->range = value;
}

/* Encoders 0 and 1 */
void AnyCardX_setEncodeMode(int encoder, int value)
{
    if (encoder >= 0 && encoder < ENCODERS)
        card.encode_mode[encoder] = value;
}

void AnyCardX_SetEncodeStep(int encoder, int value)
{
    if (encoder >= 0 && encoder < ENCODERS)
        card.encode_step[encoder] = value;
}

void AnyCardX_setEncodeReversed(int encoder, int value)
{
    if (encoder >= 0 && encoder < ENCODERS)
        card.encode_reversed[encoder] = value == 1;
}

/* Compensation */
int AnyCardX_setCompensateStart(int channel, double value)
{
    if (!channel_ok(channel) || value < 0)
        return 0;
    card.compensate[channel].start = value;
    return 1;
}

int AnyCardX_setCompensateRange(int channel, double value)
{
    if (!channel_ok(channel) || value < 0)
        return 0;
    card.compensate[channel].range = value;
    return 1;
}

int AnyCardX_setCompensateGain(int channel, double value)
{
    if (!channel_ok(channel) || value < 0 || value > 110)
        return 0;
    card.compensate_gain[channel] = value;
    return 1;
}

int AnyCardX_setCreatePoint(int channel, int value)
{
    return channel_ok(channel) && (value == 0 || value == 1);
}

/* Phased-array groups and focal laws */
void AnyCardX_setGroupBeamMax(int group, int value)
{
    if (group_ok(group) && value >= 1 && value <= 128)
        card.beams[group] = value;
}

int AnyCardX_setElementMax(int group, int value)
{
    if (!group_ok(group) || value < 1)
        return 0;
    card.elements[group] = value;
    return 1;
}

int AnyCardX_setApertureMax(int group, int value)
{
    if (!group_ok(group) || value < 1 || value > card.elements[group])
        return 0;
    card.apertures[group] = value;
    return 1;
}

static int foculaw_fits(int group, int beam, int start_element, int aperture)
{
    return group_ok(group) && beam >= 0 && beam < card.beams[group] && aperture >= 1 &&
           aperture <= card.apertures[group] && start_element >= 0 &&
           start_element + aperture <= card.elements[group];
}

int AnyCardX_setFoculawRxDelay(int group, int beam, int start_element, int aperture, double *delays)
{
    (void)delays;
    return foculaw_fits(group, beam, start_element, aperture);
}

int AnyCardX_setFoculawTxDelay(int group, int beam, int start_element, int aperture, double *delays)
{
    (void)delays;
    return foculaw_fits(group, beam, start_element, aperture);
}

/* Packets */
static void fill_gate(uint8_t *state, uint16_t *data, uint32_t *site, int in_gate, uint16_t height)
{
    *state = in_gate;
    *data = htons(in_gate ? height : 0);
    *site = htonl(in_gate ? (uint32_t)lround(REFLECTOR_US * 100) : 0);
}

static int next_packet(acq_packet **packet)
{
    *packet = NULL;
    if (!card.open)
        return -1;
    int channel = -1;
    for (int i = 0; i < CHANNELS && channel < 0; i++)
        if (card.pulser[(card.next_channel + i) % CHANNELS])
            channel = (card.next_channel + i) % CHANNELS;
    if (!card.acq || channel < 0)
        return 2;
    card.next_channel = (channel + 1) % CHANNELS;

    acq_packet *p = &card.packet;
    memset(p, 0, sizeof *p);
    head_info *h = &p->head;
    h->StartMark = 0xAA;
    h->CardID = 1;
    h->CardNumber = 1;
    h->magicId1 = 0xBB;
    h->magicId2 = 0xEE;
    h->FrameIndex = htonl(++card.frame);
    h->packetCnt = htonl(++card.packets);
    h->ChannelIndex = htons((uint16_t)channel);
    for (int e = 0; e < ENCODERS; e++)
        if (card.encode_mode[e] != 0)
            card.encode_count[e] += card.encode_reversed[e] ? -card.encode_step[e] : card.encode_step[e];
    h->encodeX0 = htonl((uint32_t)card.encode_count[0]);
    h->encodeY0 = htonl((uint32_t)card.encode_count[1]);

    window w = card.sampling[channel];
    int seen = holds(w, REFLECTOR_US);
    uint16_t height = 0;
    if (seen)
    {
        double db = card.gain[channel];
        if (holds(card.compensate[channel], REFLECTOR_US))
            db += card.compensate_gain[channel];
        height = (uint16_t)fmin(255.0, round(pow(10.0, db / 20.0)));
        p->samples[(int)floor((REFLECTOR_US - w.start) * SAMPLES / w.range)] = (uint8_t)height;
    }
    window *gate = card.gate[channel];
    fill_gate(&h->GateAState, &h->GateAData, &h->GateALoc, seen && holds(gate[0], REFLECTOR_US), height);
    fill_gate(&h->GateBState, &h->GateBData, &h->GateBSite, seen && holds(gate[1], REFLECTOR_US), height);
    fill_gate(&h->GateCState, &h->GateCData, &h->GateCSite, seen && holds(gate[2], REFLECTOR_US), height);
    fill_gate(&h->GateDState, &h->GateDData, &h->GateDSite, seen && holds(gate[3], REFLECTOR_US), height);
    fill_gate(&h->GateEState, &h->GateEData, &h->GateESite, seen && holds(gate[4], REFLECTOR_US), height);
    fill_gate(&h->GateFState, &h->GateFData, &h->GateFSite, seen && holds(gate[5], REFLECTOR_US), height);
    *packet = p;
    return 1;
}

int ReadData(void **data)
{
    acq_packet *p;
    int value = next_packet(&p);
    *data = p;
    return value;
}

int ReadCopyData(void **data)
{
    acq_packet *p;
    int value = next_packet(&p);
    if (p)
        memcpy(*data, p, sizeof *p);
    else
        *data = NULL;
    return value;
}

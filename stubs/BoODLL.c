/*
 * Working replacement for the native G.723.1 codec BoODLL.dll that src/SoftCodec.cs imports.
 * It hands the coding on to libavcodec's G.723.1 encoder and decoder (6.3 kbit/s, 8 kHz mono,
 * 240 samples to one 24-byte frame). Built as libBoODLL.so, where Mono finds "BoODLL.dll".
 */
#include <stdint.h>
#include <string.h>
#include <libavcodec/avcodec.h>

#define WAV_FRAME_SIZE 240
#define G723_FRAME_SIZE 24

static AVCodecContext *s_Coder;
static AVCodecContext *s_Decoder;

/* Opens a G.723.1 encoder or decoder for S16, 8000 Hz, mono, 6300 bit/s. */
static AVCodecContext *Open(const AVCodec *aCodec)
{
    AVCodecContext *lCtx = avcodec_alloc_context3(aCodec);
    lCtx->sample_fmt = AV_SAMPLE_FMT_S16;
    lCtx->sample_rate = 8000;
    lCtx->bit_rate = 6300;
    av_channel_layout_default(&lCtx->ch_layout, 1);
    if (avcodec_open2(lCtx, aCodec, NULL) < 0)
    {
        avcodec_free_context(&lCtx);
    }
    return lCtx;
}

void Init_G723_1(void)
{
    avcodec_free_context(&s_Coder);
    avcodec_free_context(&s_Decoder);
    s_Coder = Open(avcodec_find_encoder(AV_CODEC_ID_G723_1));
    s_Decoder = Open(avcodec_find_decoder(AV_CODEC_ID_G723_1));
}

/* Frame and packet are made per call: the recording thread codes while another decodes. */
void Coder_G723_1(int16_t *DataBuff, uint8_t *Vout)
{
    AVFrame *lFrame = av_frame_alloc();
    AVPacket *lPacket = av_packet_alloc();
    memset(Vout, 0, G723_FRAME_SIZE);
    lFrame->format = AV_SAMPLE_FMT_S16;
    lFrame->sample_rate = 8000;
    lFrame->nb_samples = WAV_FRAME_SIZE;
    av_channel_layout_default(&lFrame->ch_layout, 1);
    if (s_Coder && av_frame_get_buffer(lFrame, 0) >= 0)
    {
        memcpy(lFrame->data[0], DataBuff, WAV_FRAME_SIZE * sizeof(int16_t));
        if (avcodec_send_frame(s_Coder, lFrame) >= 0 && avcodec_receive_packet(s_Coder, lPacket) >= 0)
        {
            memcpy(Vout, lPacket->data, lPacket->size < G723_FRAME_SIZE ? lPacket->size : G723_FRAME_SIZE);
        }
    }
    av_packet_free(&lPacket);
    av_frame_free(&lFrame);
}

void Decoder_G723_1(int16_t *DataBuff, uint8_t *Vinp)
{
    uint8_t lData[G723_FRAME_SIZE + AV_INPUT_BUFFER_PADDING_SIZE] = { 0 };
    AVFrame *lFrame = av_frame_alloc();
    AVPacket *lPacket = av_packet_alloc();
    memset(DataBuff, 0, WAV_FRAME_SIZE * sizeof(int16_t));
    memcpy(lData, Vinp, G723_FRAME_SIZE);
    lPacket->data = lData;
    lPacket->size = G723_FRAME_SIZE;
    if (s_Decoder && avcodec_send_packet(s_Decoder, lPacket) >= 0 && avcodec_receive_frame(s_Decoder, lFrame) >= 0)
    {
        memcpy(DataBuff, lFrame->data[0],
            (lFrame->nb_samples < WAV_FRAME_SIZE ? lFrame->nb_samples : WAV_FRAME_SIZE) * sizeof(int16_t));
    }
    lPacket->data = NULL;
    av_packet_free(&lPacket);
    av_frame_free(&lFrame);
}

/*
 * Checks the rules of G723Pack, WavPack and WavPackQueue on their own, without the window. Error
 * codes are read only from error packets, a WavPack holds at most 960 samples, and the queue hands
 * out packs in order while Read blocks on an empty queue.
 */
using System.Threading.Tasks;
using Xunit;

namespace TestVoiceNET.Tests
{
    /// <summary>
    /// The rules of the packs and the queue that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void G723PackReadsErrorsOnlyFromErrorPackets()
        {
            byte[] lBody = new byte[125];
            lBody[124] = (byte)G723Pack.codError.ceBadFormat;
            Assert.Equal(G723Pack.codError.ceNone, new G723Pack(125, lBody).GetError());
            lBody[123] = (byte)G723Pack.typPack.tpError;
            Assert.Equal(G723Pack.codError.ceBadFormat, new G723Pack(125, lBody).GetError());

            // A 126-byte body, one byte longer than a packet, is not taken: Data stays all zero
            // even though byte 123 marks an error.
            byte[] lLong = new byte[126];
            lLong[123] = (byte)G723Pack.typPack.tpError;
            Assert.All(new G723Pack(126, lLong).Data, b => Assert.Equal(0, b));
        }

        [Fact]
        public void WavPackClampsTo960Samples()
        {
            // A length of 1000 is clamped to 960, the samples of four 240-sample frames.
            Assert.Equal(960, new WavPack(1000, new short[1000]).Len);
        }

        [Fact]
        public async Task WavPackQueueGivesPacksInOrderAndReadWaits()
        {
            WavPackQueue lQueue = new WavPackQueue();
            lQueue.Put(new WavPack(1, new short[] { 1 }));
            lQueue.Put(new WavPack(2, new short[] { 2, 2 }));
            lQueue.Read(out WavPack lPack);
            Assert.Equal(1, lPack.Len);
            lQueue.Read(out lPack);
            Assert.Equal(2, lPack.Len);

            Task<WavPack> lRead = Task.Run(() => { lQueue.Read(out WavPack lNext); return lNext; });
            // With the queue empty, the read must still be waiting after 200 ms. The Put below
            // must then release it within five seconds.
            Assert.NotSame(lRead, await Task.WhenAny(lRead, Task.Delay(200)));
            lQueue.Put(new WavPack(3, new short[] { 3, 3, 3 }));
            Assert.Same(lRead, await Task.WhenAny(lRead, Task.Delay(5000)));
            Assert.Equal(3, (await lRead).Len);
        }
    }
}

/*
 * Round-trip tests for the SounDecoder decoders. A 441 Hz stereo tone of 22050 frames is written
 * once as WAV, re-encoded by external programs and opened through SoundDecoder.Identify, or
 * directly as MpegAudioDecoder. Each test then checks the format, length, decoded samples and
 * seeking: lossless output must match exactly, and lossy output is judged by level and frequency
 * per window. The other tests cover SoundPart bounds, streams that cannot be identified or opened,
 * and an array that must not be kept alive after a failed read.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SounDecoder;
using SounDecoder.Sounds;
using Xunit;

namespace Tests
{
    public class DecoderTests
    {
        /// <summary>
        /// Source holds 44100 interleaved shorts; Wave is written once when the class is
        /// initialized and is reused by every test.
        /// </summary>
        static readonly short[] Source = Helpers.Tone(441, 22050);
        static readonly string Wave = Helpers.WriteWave("decoder.wav", Source);

        static SoundDecoder Open(string path, bool mpeg = false)
        {
            var stream = File.OpenRead(path);
            // The mpeg flag skips Identify; the test data uses it for the MP3 written without an
            // ID3v2 tag.
            var decoder = mpeg ? new MpegAudioDecoder(stream) : SoundDecoder.Identify(stream);
            decoder.Open();
            return decoder;
        }

        [Theory]
        [InlineData("decoder.flac", "-s -f -o {1} {0}", typeof(NativeFlacDecoder))]
        [InlineData("decoder.oga", "-s -f --ogg -o {1} {0}", typeof(OggFlacDecoder))]
        public void FlacDecodesLosslesslyAndSeeks(string name, string arguments, Type decoderType)
        {
            using (var decoder = Open(Helpers.Encode(Wave, name, "flac", arguments)))
            {
                Assert.IsType(decoderType, decoder);
                Assert.Equal(new SoundFormat { Channels = 2, SamplesPerSecond = 44100, BitsPerSample = 16 }, decoder.Format);
                Assert.Equal(22050, decoder.Length);
                Assert.Equal(Source, (short[])decoder.ReadEntireData(typeof(short)));

                // Position counts frames, while Read takes and returns a count of bytes: 4000
                // bytes fill the 2000 shorts, which is 1000 frames starting at sample index 20000,
                // so the position ends at 11000.
                decoder.Position = 10000;
                var part = new short[2000];
                Assert.Equal(4000, decoder.Read(part, 0, 4000));
                Assert.Equal(Source.Skip(20000).Take(2000), part);
                Assert.Equal(11000, decoder.Position);
            }
        }

        [Fact]
        public void WaveDecodesToItsSamples()
        {
            using (var decoder = Open(Wave))
            {
                Assert.IsType<WaveLpcmDecoder>(decoder);
                Assert.Equal(Source, (short[])decoder.ReadEntireData(typeof(short)));
            }

            // A list chunk of odd size, with its pad byte, before the data chunk.
            var bytes = File.ReadAllBytes(Wave).ToList();
            // Byte 36 is right after the 12-byte RIFF header and the 24-byte fmt chunk; the 14
            // inserted bytes are an 8-byte header, 5 bytes of declared content and one pad byte,
            // all of which the decoder must step over to reach data.
            bytes.InsertRange(36, new byte[] { (byte)'L', (byte)'I', (byte)'S', (byte)'T', 5, 0, 0, 0, (byte)'I', (byte)'N', (byte)'F', (byte)'O', (byte)'x', 0 });
            using (var decoder = new WaveLpcmDecoder(new MemoryStream(bytes.ToArray())))
            {
                decoder.Open();
                Assert.Equal(Source, (short[])decoder.ReadEntireData(typeof(short)));
            }
        }

        /// <summary>
        /// Lossy formats: the length is close to the source's, the tone comes back at its level,
        /// and reading after setting Position gives what reading through gives there.
        /// </summary>
        [Theory]
        [InlineData("decoder.ogg", "oggenc", "-Q -q 6 -o {1} {0}", false, typeof(OggVorbisDecoder))]
        [InlineData("decoder.mp3", "lame", "--quiet --add-id3v2 -b 192 {0} {1}", false, typeof(MpegAudioDecoder))]
        [InlineData("decoder-plain.mp3", "lame", "--quiet -b 192 {0} {1}", true, typeof(MpegAudioDecoder))]
        public void LossyFormatsDecodeAndSeek(string name, string program, string arguments, bool mpeg, Type decoderType)
        {
            using (var decoder = Open(Helpers.Encode(Wave, name, program, arguments), mpeg))
            {
                Assert.IsType(decoderType, decoder);
                Assert.Equal(2, decoder.Format.Channels);
                Assert.Equal(44100, decoder.Format.SamplesPerSecond);
                Assert.Equal(16, decoder.Format.BitsPerSample);
                // The lossy length may fall up to 100 frames short of the source's 22050 or run up
                // to 2400 frames past it.
                Assert.InRange(decoder.Length, 22050 - 100, 22050 + 2400);

                var all = (short[])decoder.ReadEntireData(typeof(short));
                // Skipping 4000 shorts (2000 frames) and taking 32000 shorts gives four windows of
                // 4000 frames. An amplitude of 12000 has an RMS of about 8485, and 441 Hz gives
                // about 80 crossings per window, which is 441 Hz.
                var windows = Helpers.Windows(all.Skip(4000).Take(32000).ToArray(), 4000);
                Assert.All(windows, w => Assert.InRange(w.Level, 7000, 10000));
                Assert.All(windows, w => Assert.InRange(w.Frequency, 430, 452));

                // Frame 8000 starts at sample index 16000; 2000 bytes are 1000 shorts, each
                // compared with the read-through data within 200.
                decoder.Position = 8000;
                var part = new short[1000];
                Assert.Equal(2000, decoder.Read(part, 0, 2000));
                Assert.True(all.Skip(16000).Take(1000).Zip(part, (a, b) => Math.Abs(a - b)).Max() < 200);
                // The native decoder writes no further than the array holds.
                Assert.Throws<ArgumentException>(() => decoder.Read(part, 0, 4000));
            }
        }

        [Fact]
        public void ReadErrorLeavesTheArrayUnpinned()
        {
            // A damaged page in the middle: the decoder reports the hole in the data.
            var wave = Helpers.WriteWave("long.wav", Helpers.Tone(441, 441000));
            // The source is 441000 frames (10 s); 16 bytes three quarters into the encoded file
            // are flipped by XOR with 0x55.
            var ogg = File.ReadAllBytes(Helpers.Encode(wave, "hole.ogg", "oggenc", "-Q -o {1} {0}"));
            for (int i = ogg.Length * 3 / 4; i < ogg.Length * 3 / 4 + 16; i++) ogg[i] ^= 0x55;
            var decoder = SoundDecoder.Identify(new MemoryStream(ogg));
            decoder.Open();
            Exception error = null;
            WeakReference data = null;
            // The array lives on a thread of its own, so nothing but a pin keeps it alive.
            var thread = new Thread(() =>
            {
                // Length times 4 bytes is the whole stream as 16-bit stereo.
                var array = new byte[decoder.Length * 4];
                data = new WeakReference(array);
                try { decoder.Read(array, 0, array.Length); }
                catch (Exception e) { error = e; }
            });
            thread.Start();
            thread.Join();
            // Collecting, running finalizers and collecting again frees the array unless something
            // still holds it, so IsAlive being false shows that no pin outlived the exception.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            Assert.IsType<InvalidOperationException>(error);
            Assert.False(data.IsAlive);
        }

        [Fact]
        public void PartEndsAtTheDecodersLength()
        {
            using (var decoder = Open(Wave))
            {
                var whole = new SoundPart(decoder);
                // With no range given, the part spans the whole decoder, 0 to 22050.
                Assert.Equal(new long[] { 0, 22050, 22050 }, new[] { whole.Start, whole.End, whole.Length });
                var clipped = new SoundPart(decoder, 50, 5000000);
                // The length of 5000000 is clamped: End stops at the decoder's 22050, so Length is
                // 22050 - 50 = 22000.
                Assert.Equal(new long[] { 22050, 22000 }, new[] { clipped.End, clipped.Length });
            }
        }

        [Fact]
        public void ForeignAndBrokenStreamsFail()
        {
            // 64 zero bytes match no format, so Identify itself throws.
            Assert.Throws<InvalidDataException>(() => SoundDecoder.Identify(new MemoryStream(new byte[64])));

            // A stream that starts like FLAC but holds no stream info.
            var fake = new byte[4096];
            "fLaC".Select((c, i) => fake[i] = (byte)c).ToArray();
            var flac = SoundDecoder.Identify(new MemoryStream(fake));
            Assert.Throws<InvalidDataException>(() => flac.Open());
            // A failed Open leaves Opened false.
            Assert.False(flac.Opened);

            // An Ogg Vorbis file cut after its first pages.
            var ogg = File.ReadAllBytes(Helpers.Encode(Wave, "cut.ogg", "oggenc", "-Q -o {1} {0}")).Take(200).ToArray();
            var vorbis = SoundDecoder.Identify(new MemoryStream(ogg));
            Assert.Throws<InvalidDataException>(() => vorbis.Open());

            // No MPEG frame: the format cannot be read.
            var mpeg = new MpegAudioDecoder(new MemoryStream(new byte[4096]));
            // For MPEG, a stream without a frame throws InvalidOperationException rather than
            // InvalidDataException.
            Assert.Throws<InvalidOperationException>(() => mpeg.Open());
            Assert.False(mpeg.Opened);
        }
    }
}

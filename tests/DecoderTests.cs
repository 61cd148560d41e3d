using System;
using System.IO;
using System.Linq;
using SounDecoder;
using SounDecoder.Sounds;
using Xunit;

namespace Tests
{
    public class DecoderTests
    {
        static readonly short[] Source = Helpers.Tone(441, 22050);
        static readonly string Wave = Helpers.WriteWave("decoder.wav", Source);

        static SoundDecoder Open(string path, bool mpeg = false)
        {
            var stream = File.OpenRead(path);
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
                Assert.InRange(decoder.Length, 22050 - 100, 22050 + 2400);

                var all = (short[])decoder.ReadEntireData(typeof(short));
                var windows = Helpers.Windows(all.Skip(4000).Take(32000).ToArray(), 4000);
                Assert.All(windows, w => Assert.InRange(w.Level, 7000, 10000));
                Assert.All(windows, w => Assert.InRange(w.Frequency, 430, 452));

                decoder.Position = 8000;
                var part = new short[1000];
                Assert.Equal(2000, decoder.Read(part, 0, 2000));
                Assert.True(all.Skip(16000).Take(1000).Zip(part, (a, b) => Math.Abs(a - b)).Max() < 200);
            }
        }

        [Fact]
        public void PartEndsAtTheDecodersLength()
        {
            using (var decoder = Open(Wave))
            {
                var whole = new SoundPart(decoder);
                Assert.Equal(new long[] { 0, 22050, 22050 }, new[] { whole.Start, whole.End, whole.Length });
                var clipped = new SoundPart(decoder, 50, 5000000);
                Assert.Equal(new long[] { 22050, 22000 }, new[] { clipped.End, clipped.Length });
            }
        }

        [Fact]
        public void ForeignAndBrokenStreamsFail()
        {
            Assert.Throws<InvalidDataException>(() => SoundDecoder.Identify(new MemoryStream(new byte[64])));

            // A stream that starts like FLAC but holds no stream info.
            var fake = new byte[4096];
            "fLaC".Select((c, i) => fake[i] = (byte)c).ToArray();
            var flac = SoundDecoder.Identify(new MemoryStream(fake));
            Assert.Throws<InvalidDataException>(() => flac.Open());
            Assert.False(flac.Opened);

            // An Ogg Vorbis file cut after its first pages.
            var ogg = File.ReadAllBytes(Helpers.Encode(Wave, "cut.ogg", "oggenc", "-Q -o {1} {0}")).Take(200).ToArray();
            var vorbis = SoundDecoder.Identify(new MemoryStream(ogg));
            Assert.Throws<InvalidDataException>(() => vorbis.Open());

            // No MPEG frame: the format cannot be read.
            var mpeg = new MpegAudioDecoder(new MemoryStream(new byte[4096]));
            Assert.Throws<InvalidOperationException>(() => mpeg.Open());
            Assert.False(mpeg.Opened);
        }
    }
}

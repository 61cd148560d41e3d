using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OpenTK.Audio;
using SWRS_BGM;
using SWRS_BGM.Audio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Plays through OpenAL Soft's wave backend and reads what it wrote, in windows of 0.25 s.
    /// </summary>
    public class PlaybackTests
    {
        const int Window = 11025;

        static (double Level, double Frequency)[] Play(StreamingPlayer player, double seconds, Action<StreamingPlayer> halfway = null)
        {
            Alut.Init();
            try
            {
                player.Play();
                for (int i = 0; i < seconds * 20; i++)
                {
                    if (i == (int)(seconds * 10) && halfway != null) halfway(player);
                    player.EnterFrame();
                    Thread.Sleep(50);
                }
                player.Dispose();
            }
            finally
            {
                Helpers.alutExit();
            }
            var windows = Helpers.Windows(Helpers.ReadWave(Helpers.OutputFile), Window);
            // Playback starts at the first window with sound.
            return windows.SkipWhile(w => w.Level < 100).ToArray();
        }

        static readonly string ToneAndSilence = Helpers.WriteWave("half.wav", Helpers.Tone(441, 22050, 22050));

        [Fact]
        public void LoopingTrackRepeatsFromItsLoopPoint()
        {
            var player = new WaveStreamingPlayer(File.OpenRead(ToneAndSilence));
            player.Initialize();
            player.SetLoopPositionBySeconds(0);
            player.HasLoopPosition = true;

            var windows = Play(player, 3);
            Assert.True(windows.Length >= 9);
            // Tone, silence, tone: the second and the third pass start at the loop point.
            foreach (int i in new[] { 0, 4, 8 })
            {
                Assert.InRange(windows[i + 1].Level, 7000, 10000);
                Assert.InRange(windows[i + 1].Frequency, 430, 452);
            }
            foreach (int i in new[] { 3, 7 })
                Assert.True(windows[i].Level < 100);
        }

        [Theory]
        [InlineData("half.wav", FileFormat.Auto)]
        [InlineData("half.mp3", FileFormat.MpegAudio)]
        public void TrackWithoutLoopStopsAtItsEnd(string name, FileFormat format)
        {
            string file = format == FileFormat.MpegAudio ? Helpers.Encode(ToneAndSilence, name, "lame", "--quiet -b 192 {0} {1}") : ToneAndSilence;
            var player = new WaveStreamingPlayer(File.OpenRead(file)) { FileFormat = format };
            player.Initialize();

            var windows = Play(player, 3);
            Assert.InRange(windows[1].Frequency, 430, 452);
            Assert.All(windows.Skip(3), w => Assert.True(w.Level < 100));
            Assert.Equal(SoundState.None, player.State);
        }

        /// <summary>Tones of a second each: 441, 882 and 1323 Hz, the right channel at half the level of the left.</summary>
        static readonly string Pack = Helpers.WriteRaw("pack.dat", Helpers.Tone(441, 44100).Concat(Helpers.Tone(882, 44100)).Concat(Helpers.Tone(1323, 44100)).ToArray());

        /// <summary>
        /// The player the program creates for a .dat entry of the pack.
        /// </summary>
        static StreamingPlayer DatPlayer(int start, double loopPoint, int length)
        {
            var entry = new MusicEntry(Settings.Instance.Document.Document) { FileName = Pack, StartPoint = start, LoopPoint = loopPoint, Length = length };
            return (StreamingPlayer)Helpers.Call(new PlayerComponent(), "CreatePlayer", entry);
        }

        [Fact]
        public void DatTrackLoopsFromItsLoopPointAndNeverPlaysPastItsLength()
        {
            // Half a second of the first tone, then the second one, looping from 2 bytes past its
            // first frame; the third tone follows the track's length in the file.
            var windows = Play(DatPlayer(88200, 88202, 264600), 4);
            Assert.True(windows.Length >= 14);
            Assert.InRange(windows[1].Frequency, 430, 452);
            // The left channel stays on the left after each loop.
            Assert.All(windows.Skip(3).Take(11), w => { Assert.InRange(w.Frequency, 870, 894); Assert.InRange(w.Level, 7000, 10000); });
        }

        [Fact]
        public async Task DatTrackWithNothingPastItsLoopPointEndsThere()
        {
            var play = Task.Run(() => Play(DatPlayer(176400, 176400, 176400), 2.5));
            Assert.Same(play, await Task.WhenAny(play, Task.Delay(20000)));
            var windows = await play;
            Assert.InRange(windows[1].Frequency, 870, 894);
            Assert.All(windows.Skip(5), w => Assert.True(w.Level < 100));
        }

        [Fact]
        public void VolumeSetsTheSourceGain()
        {
            var player = new WaveStreamingPlayer(File.OpenRead(ToneAndSilence));
            player.Initialize();
            player.SetLoopPositionBySamples(0);
            player.HasLoopPosition = true;

            var windows = Play(player, 4, p => p.Volume = 0.5);
            Assert.Equal(0.5, player.Volume);
            double before = windows[1].Level, after = windows[13].Level;
            Assert.InRange(after / before, 0.45, 0.55);
        }

        [Fact]
        public void WaveTrackLoopsAtItsEndPosition()
        {
            var player = new WaveStreamingPlayer(File.OpenRead(ToneAndSilence));
            player.Initialize();
            player.SetLoopPositionBySamples(0);
            player.HasLoopPosition = true;
            player.HasEndPosition = true;
            player.EndPosition = 22050;

            // The silence past the end position is never heard.
            var windows = Play(player, 3);
            Assert.All(windows.Take(10), w => Assert.InRange(w.Level, 7000, 10000));
        }

        [Fact]
        public async Task WaveTrackLoopingAtItsLengthEndsThere()
        {
            var entry = new MusicEntry(Settings.Instance.Document.Document) { FileName = ToneAndSilence, UseLoop = true, LoopPoint = 1 };
            var play = Task.Run(() => Play((StreamingPlayer)Helpers.Call(new PlayerComponent(), "CreatePlayer", entry), 2.5));
            Assert.Same(play, await Task.WhenAny(play, Task.Delay(20000)));
            var windows = await play;
            Assert.InRange(windows[1].Frequency, 430, 452);
            Assert.All(windows.Skip(6), w => Assert.True(w.Level < 100));
        }

        [Theory]
        [InlineData(".dat")]
        [InlineData(".wav")]
        public void StoppedTrackPlaysAgainFromItsStart(string kind)
        {
            var player = kind == ".dat" ? DatPlayer(176400, 176400, 176400) : new WaveStreamingPlayer(File.OpenRead(ToneAndSilence));
            // The track has played out when Play is called again, halfway.
            var windows = Play(player, 5, p => p.Play());
            Assert.Contains(windows.Skip(8), w => w.Level > 7000);
        }
    }
}

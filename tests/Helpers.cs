/*
 * Test support shared by the test classes. It writes tone samples as WAV or raw files into one
 * data folder, runs external encoders on them, reads the data chunk back from WAV files and
 * measures each window's level and frequency. It also builds memory images for BattleParameters,
 * imports native functions and reaches non-public members by reflection. Because the tests share
 * these fixed file names, the assembly attribute makes them run one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Sound files, memory images and the OpenAL wave output the tests share.
    /// </summary>
    static class Helpers
    {
        public static readonly string Folder = Path.Combine(Application.StartupPath, "data");

        /// <summary>
        /// Interleaved 16-bit stereo samples: left a tone of the given frequency, right its half.
        /// </summary>
        public static short[] Tone(double frequency, int frames, int silentFrames = 0)
        {
            // The frames past the tone stay zero, which gives the trailing silence.
            var samples = new short[(frames + silentFrames) * 2];
            for (int i = 0; i < frames; i++)
            {
                // The sample rate is fixed at 44100. For example, at 441 Hz frame 25 is sin(π/2) ·
                // 12000 = 12000, and its right sample is 6000.
                samples[2 * i] = (short)(12000 * Math.Sin(2 * Math.PI * frequency * i / 44100));
                samples[2 * i + 1] = (short)(samples[2 * i] / 2);
            }
            return samples;
        }

        public static string WriteWave(string name, short[] samples)
        {
            Directory.CreateDirectory(Folder);
            string path = Path.Combine(Folder, name);
            using (var w = new BinaryWriter(File.Create(path)))
            {
                // The RIFF size is 36 plus the data bytes: 4 for "WAVE", 24 for the fmt chunk and
                // 8 for the data header.
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + samples.Length * 2);
                // The fmt chunk is 16 bytes long, format 1 (PCM), with 2 channels.
                w.Write(Encoding.ASCII.GetBytes("WAVEfmt ")); w.Write(16); w.Write((short)1); w.Write((short)2);
                // Byte rate 176400 and block align 4, because each frame is two 16-bit samples.
                w.Write(44100); w.Write(44100 * 4); w.Write((short)4); w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(samples.Length * 2);
                foreach (var s in samples) w.Write(s);
            }
            return path;
        }

        public static string WriteRaw(string name, short[] samples)
        {
            Directory.CreateDirectory(Folder);
            string path = Path.Combine(Folder, name);
            var bytes = new byte[samples.Length * 2];
            // The raw file is the samples' bytes in memory order, with no header.
            Buffer.BlockCopy(samples, 0, bytes, 0, bytes.Length);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Runs an encoder from Debian's packages and returns the file it wrote.
        /// </summary>
        public static string Encode(string source, string target, string program, string arguments)
        {
            string path = Path.Combine(Folder, target);
            // In arguments, {0} is replaced by the source path and {1} by the target path.
            using (var p = Process.Start(new ProcessStartInfo(program, string.Format(arguments, source, path)) { UseShellExecute = false, RedirectStandardError = true }))
            {
                // Standard error is drained before waiting, so the encoder cannot block on a full
                // pipe.
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
            return path;
        }

        /// <summary>
        /// The 16-bit samples of a WAV file's data chunk, as OpenAL Soft's wave backend writes it.
        /// </summary>
        public static short[] ReadWave(string path)
        {
            var bytes = File.ReadAllBytes(path);
            // Chunk walking starts after the 12-byte RIFF header and advances by 8 plus each
            // chunk's declared size until it finds "data".
            int at = 12;
            while (Encoding.ASCII.GetString(bytes, at, 4) != "data")
                at += 8 + BitConverter.ToInt32(bytes, at + 4);
            // The samples run to the end of the file; the data chunk's size field is not read.
            var samples = new short[(bytes.Length - at - 8) / 2];
            Buffer.BlockCopy(bytes, at + 8, samples, 0, samples.Length * 2);
            return samples;
        }

        /// <summary>
        /// The left channel's level and zero crossings a second over each window of the given length.
        /// </summary>
        public static (double Level, double Frequency)[] Windows(short[] stereo, int frames)
        {
            // Only whole windows are measured; frames left over after the last one are ignored.
            return Enumerable.Range(0, stereo.Length / 2 / frames).Select(w =>
            {
                double sum = 0; int crossings = 0;
                for (int i = w * frames; i < (w + 1) * frames; i++)
                {
                    sum += (double)stereo[2 * i] * stereo[2 * i];
                    // A crossing is a sign change between consecutive left samples within one
                    // window.
                    if (i > w * frames && (stereo[2 * i - 2] < 0) != (stereo[2 * i] < 0)) crossings++;
                }
                // The level is the RMS. Crossings divided by 2 are cycles, and multiplying by
                // 44100/frames turns them into Hz: 80 crossings over 4000 frames give 441.
                return (Math.Sqrt(sum / frames), crossings / 2.0 * 44100 / frames);
            }).ToArray();
        }

        public static string OutputFile
        {
            get
            {
                var conf = File.ReadAllLines(Environment.GetEnvironmentVariable("ALSOFT_CONF"));
                // ALSOFT_CONF names the config file; exactly one "file = " line must exist, and
                // Single throws otherwise.
                return conf.Single(a => a.StartsWith("file = ")).Substring(7);
            }
        }

        [DllImport("libalut.so.0")]
        public static extern bool alutExit();

        /// <summary>
        /// Writes a memory image of the game for the stubs/ stand-in at the SWRS_ addresses.
        /// </summary>
        public static void WriteImage(string path, int scene, int stage = 0, bool battle = false, int left = 0, int right = 0,
            int leftWins = 0, int rightWins = 0, int leftMotion = 0, int rightMotion = 0, int phase = 0)
        {
            Directory.CreateDirectory(Folder);
            // The image starts zero-filled; put copies the first size bytes of BitConverter's
            // encoding of the value, the low bytes on a little-endian machine.
            var image = new byte[0x8A1000];
            Action<int, int, int> put = (address, value, size) => Array.Copy(BitConverter.GetBytes(value), 0, image, address, size);
            put(0x8A0044, scene, 4);
            put(0x8971CE, stage, 2);
            put(0x899D10, left, 4);
            put(0x899D30, right, 4);
            if (battle)
            {
                // The battle block stores a pointer to a manager block, which holds the phase and
                // pointers to two character objects, each with a 1-byte win count and a 2-byte
                // motion.
                const int manager = 0x100000, leftObject = 0x110000, rightObject = 0x120000;
                put(0x8985E4, manager, 4);
                put(manager + 0x88, phase, 4);
                put(manager + 0x0c, leftObject, 4);
                put(manager + 0x10, rightObject, 4);
                put(leftObject + 0x573, leftWins, 1);
                put(rightObject + 0x573, rightWins, 1);
                put(leftObject + 0x13c, leftMotion, 2);
                put(rightObject + 0x13c, rightMotion, 2);
            }
            // The image reaches path through a temporary file and an overwriting copy, replacing
            // any earlier image.
            File.WriteAllBytes(path + ".tmp", image);
            File.Copy(path + ".tmp", path, true);
        }

        [DllImport("kernel32")]
        public static extern IntPtr OpenProcess(int access, bool inherit, int processId);

        [DllImport("kernel32")]
        public static extern bool CloseHandle(IntPtr handle);

        public static object Get(object target, string name)
        {
            // Passing a Type reads a static member; otherwise an instance member is read. A field
            // is tried first, then a property.
            var type = target as Type ?? target.GetType();
            var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
            if (field != null) return field.GetValue(target is Type ? null : target);
            return type.GetProperty(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).GetValue(target is Type ? null : target);
        }

        public static object Call(object target, string name, params object[] arguments)
        {
            // Only non-public instance methods are found; PlaybackTests uses this to call
            // CreatePlayer.
            return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, arguments);
        }
    }
}

/*
 * Wraps the OpenAL and ALUT native libraries so the players can make sources and buffers, queue
 * PCM data and control playback. The plural native entry points stay private, and public helpers
 * call them with a count of 1 and a single id passed by ref or out. SoundFormat turns a channel
 * count and bit depth into an OpenAL format constant, and SoundData pairs that format with the raw
 * bytes. BufferData uploads those bytes in one call. Alut.Init has to succeed first, because it
 * opens the device and makes the context current that every AL call acts on.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace OpenTK.Audio
{
    /// <summary>
    /// The OpenAL calls the players make, on the system's OpenAL library.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static class AL
    {
        /// <summary>
        /// Every DllImport in AL names this one library, so changing it moves all of the AL calls
        /// together.
        /// </summary>
        internal const string Library = "openal32.dll";

        /// <summary>
        /// Private because GenSource wraps it. With n = 1, OpenAL writes exactly one id into the
        /// out int.
        /// </summary>
        [DllImport(Library, EntryPoint = "alGenSources")]
        private static extern void GenSources(int n, out int sources);

        [DllImport(Library, EntryPoint = "alGenBuffers")]
        private static extern void GenBuffers(int n, out int buffers);

        [DllImport(Library, EntryPoint = "alDeleteSources")]
        private static extern void DeleteSources(int n, ref int sources);

        [DllImport(Library, EntryPoint = "alDeleteBuffers")]
        private static extern void DeleteBuffers(int n, ref int buffers);

        /// <summary>
        /// ALboolean is one byte in OpenAL, so the return is marshalled as I1 rather than the
        /// default four-byte BOOL.
        /// </summary>
        [DllImport(Library, EntryPoint = "alIsSource")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsSource(int source);

        [DllImport(Library, EntryPoint = "alIsBuffer")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsBuffer(int buffer);

        [DllImport(Library, EntryPoint = "alSourcef")]
        public static extern void Source(int source, ALSourcef param, float value);

        [DllImport(Library, EntryPoint = "alGetSourcef")]
        public static extern void GetSource(int source, ALSourcef param, out float value);

        /// <summary>
        /// This overload is chosen by the ALGetSourcei parameter type and returns integer
        /// properties such as the source state or buffer counts.
        /// </summary>
        [DllImport(Library, EntryPoint = "alGetSourcei")]
        public static extern void GetSource(int source, ALGetSourcei param, out int value);

        [DllImport(Library, EntryPoint = "alSourcePlay")]
        public static extern void SourcePlay(int source);

        [DllImport(Library, EntryPoint = "alSourcePause")]
        public static extern void SourcePause(int source);

        [DllImport(Library, EntryPoint = "alSourceStop")]
        public static extern void SourceStop(int source);

        [DllImport(Library, EntryPoint = "alSourceRewind")]
        public static extern void SourceRewind(int source);

        [DllImport(Library, EntryPoint = "alSourceQueueBuffers")]
        private static extern void SourceQueueBuffers(int source, int n, ref int buffers);

        /// <summary>
        /// [Out] makes the marshaller copy back the ids OpenAL writes into the array, so the caller
        /// sees which buffers were removed.
        /// </summary>
        [DllImport(Library, EntryPoint = "alSourceUnqueueBuffers")]
        public static extern void SourceUnqueueBuffers(int source, int n, [Out] int[] buffers);

        /// <summary>
        /// The size argument is a byte count and frequency is in samples per second; the public
        /// overload fills both from SoundData.
        /// </summary>
        [DllImport(Library, EntryPoint = "alBufferData")]
        private static extern void BufferData(int buffer, int format, byte[] data, int size, int frequency);

        /// <summary>
        /// Returns the single new source id written by GenSources(1, ...).
        /// </summary>
        public static int GenSource()
        {
            int source;
            GenSources(1, out source);
            return source;
        }

        public static int GenBuffer()
        {
            int buffer;
            GenBuffers(1, out buffer);
            return buffer;
        }

        /// <summary>
        /// Passing the id by ref gives OpenAL a pointer to one int, which works as an array of
        /// length 1.
        /// </summary>
        public static void DeleteSource(int source)
        {
            DeleteSources(1, ref source);
        }

        public static void DeleteBuffer(int buffer)
        {
            DeleteBuffers(1, ref buffer);
        }

        public static void SourceQueueBuffer(int source, int buffer)
        {
            SourceQueueBuffers(source, 1, ref buffer);
        }

        /// <summary>
        /// Allocates an array of n ids for OpenAL to fill. OpenAL sets an error instead of
        /// unqueuing when n exceeds the buffers the source has already processed.
        /// </summary>
        public static int[] SourceUnqueueBuffers(int source, int n)
        {
            var buffers = new int[n];
            SourceUnqueueBuffers(source, n, buffers);
            return buffers;
        }

        public static void BufferData(int buffer, SoundData data)
        {
            // Uploads the whole Data array. For example, 44100 Hz stereo 16-bit data passes format
            // 0x1103 and sample rate 44100.
            BufferData(buffer, data.SoundFormat.Format, data.Data, data.Data.Length, data.SoundFormat.SampleRate);
        }
    }

    public enum ALSourcef
    {
        /// <summary>
        /// AL_GAIN, the source volume as a float multiplier.
        /// </summary>
        Gain = 0x100A
    }

    public enum ALGetSourcei
    {
        /// <summary>
        /// Reading SourceState yields 0x1011 to 0x1014, the same numbers SoundState uses for
        /// Initial to Stopped, so the result can be cast directly.
        /// </summary>
        SourceState = 0x1010,
        BuffersQueued = 0x1015,
        BuffersProcessed = 0x1016
    }

    /// <summary>
    /// A PCM layout that OpenAL takes: 1 or 2 channels of 8 or 16 bits.
    /// </summary>
    public struct SoundFormat
    {
        public SoundFormat(int channels, int bitsPerSample, int sampleRate)
        {
            // Only the four layouts OpenAL has constants for pass. Integer division makes
            // bitsPerSample / 16 equal 0 for 8 bits and 1 for 16, so stereo 16-bit gives 0x1100 +
            // 2 + 1 = 0x1103 and mono 8-bit gives 0x1100.
            if ((channels != 1 && channels != 2) || (bitsPerSample != 8 && bitsPerSample != 16))
                throw new NotSupportedException("OpenAL plays 1 or 2 channels of 8 or 16 bits.");
            // AL_FORMAT_MONO8, MONO16, STEREO8 and STEREO16 are 0x1100 to 0x1103 in that order.
            this.Format = 0x1100 + (channels - 1) * 2 + bitsPerSample / 16;
            this.SampleRate = sampleRate;
        }

        /// <summary>
        /// The AL_FORMAT constant computed in the constructor, passed unchanged to alBufferData.
        /// </summary>
        public int Format { get; private set; }
        public int SampleRate { get; private set; }
    }

    /// <summary>
    /// Holds a block of PCM bytes and its layout; AL.BufferData uploads the whole block in one
    /// call.
    /// </summary>
    public sealed class SoundData
    {
        public SoundData(SoundFormat format, byte[] data)
        {
            this.SoundFormat = format;
            this.Data = data;
        }

        public SoundFormat SoundFormat { get; private set; }
        public byte[] Data { get; private set; }
    }

    public static class Alut
    {
        /// <summary>
        /// Null argc and argv pass no command-line options to alutInit.
        /// </summary>
        [DllImport("alut.dll", EntryPoint = "alutInit")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Initialize(IntPtr argc, IntPtr argv);

        [DllImport("alut.dll", EntryPoint = "alutGetError")]
        private static extern int GetError();

        [DllImport("alut.dll", EntryPoint = "alutGetErrorString")]
        private static extern IntPtr GetErrorString(int error);

        /// <summary>
        /// Opens the default device and makes its context current; throws when OpenAL cannot start.
        /// </summary>
        public static void Init()
        {
            // On failure, the current ALUT error code is turned into its ANSI message text, which
            // becomes the exception message.
            if (!Initialize(IntPtr.Zero, IntPtr.Zero))
                throw new AudioContextException(Marshal.PtrToStringAnsi(GetErrorString(GetError())));
        }
    }
}

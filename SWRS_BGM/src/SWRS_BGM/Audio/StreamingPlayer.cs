/*
 * Streams audio through one OpenAL source by cycling a fixed set of four buffers, which are filled
 * with byte chunks that RetrieveBuffer handlers supply. Play creates the source and buffers on
 * first use, fills the queue and starts playback. After that the caller must call EnterFrame
 * regularly so that buffers OpenAL has finished with are refilled and queued again. A null chunk
 * means there is no more data, and no further buffers are queued. Stop, Rewind and Dispose empty
 * the queue, and Dispose also frees the OpenAL objects.
 */
using System;
using OpenTK.Audio;
using OpenTK;

namespace SWRS_BGM.Audio
{
    public class StreamingPlayer : IDisposable
    {
        /// <summary>
        /// 每个音源的缓存数量
        /// </summary>
        private const int maxBufferCount = 4;
        /// <summary>
        /// Buffer names come from AL.GenBuffer in Initialize and are deleted in Dispose, which sets
        /// this field to null.
        /// </summary>
        private int[] buffers = new int[maxBufferCount];
        /// <summary>
        /// Zero until Initialize runs and again after Dispose, so AL.IsSource returns false and
        /// State reports None.
        /// </summary>
        private int source = 0;
        /// <summary>
        /// Holds the gain while no source exists, so a volume set before Play is applied by
        /// Initialize.
        /// </summary>
        private double volume = 1;

        /// <summary>
        /// 自定义数据
        /// </summary>
        public object Tag { get; set; }
        /// <summary>
        /// 音频格式
        /// </summary>
        public SoundFormat Format { get; set; }
        /// <summary>
        /// 音量
        /// </summary>
        public double Volume
        {
            get
            {
                if (AL.IsSource(source))
                {
                    // Reads back the source's actual gain and caches it in the field.
                    return volume = GetOutValue<float>((out float rt) =>
                        {
                            AL.GetSource(source, ALSourcef.Gain, out rt);
                        });
                }
                return volume;
            }
            set
            {
                if (AL.IsSource(source))
                {
                    AL.Source(source, ALSourcef.Gain, (float)(volume = value));
                }
                else
                {
                    volume = value;
                }
            }
        }
        /// <summary>
        /// 播放状态
        /// </summary>
        public SoundState State
        {
            get
            {
                if (AL.IsSource(source))
                {
                    // The OpenAL source state integer is cast directly to SoundState.
                    return (SoundState)GetOutValue<int>((out int rt) =>
                    {
                        AL.GetSource(source, ALGetSourcei.SourceState, out rt);
                    });
                }
                return SoundState.None;
            }
            set
            {
                // Assigning None, or any other value not listed, does nothing.
                switch (value)
                {
                    case SoundState.Initial:
                        Rewind();
                        break;
                    case SoundState.Stopped:
                        Stop();
                        break;
                    case SoundState.Playing:
                        Play();
                        break;
                    case SoundState.Paused:
                        Pause();
                        break;
                }
            }
        }

        public event EventHandler Load;
        public event EventHandler<RetrieveBufferEventArgs> RetrieveBuffer;
        public event EventHandler Disposing;

        /// <summary>
        /// 需要调用Process或者EnterFrame
        /// </summary>
        public void EnterFrame()
        {
            // A player that is paused, stopped or not yet initialised is left untouched.
            if (State != SoundState.Playing)
            {
                return;
            }
            int n = GetOutValue<int>((out int rt) =>
                {
                    AL.GetSource(source, ALGetSourcei.BuffersProcessed, out rt);
                });
            int r = GetOutValue<int>((out int rt) =>
                {
                    AL.GetSource(source, ALGetSourcei.BuffersQueued, out rt);
                });
            // Nothing has finished playing, so there is nothing to recycle.
            if (n == 0 || r == 0)
            {
                return;
            }
            // This local array shadows the field and holds only the n processed buffer names.
            int[] buffers = new int[n];
            AL.SourceUnqueueBuffers(source, n, buffers);
            foreach (int buffer in buffers)
            {
                byte[] data = RetrieveNewBuffer();
                if (data == null)
                {
                    // Once the data ends, the remaining unqueued buffers stay off the queue, so
                    // the stream drains and stops.
                    break;
                }
                AL.BufferData(buffer, new SoundData(Format, data));
                AL.SourceQueueBuffer(source, buffer);
            }

            //自动启动
            if (GetOutValue<int>((out int rt) =>
                {
                    AL.GetSource(source, ALGetSourcei.BuffersQueued, out rt);
                })>0 && State != SoundState.Playing && State != SoundState.Paused)
            {
                AL.SourcePlay(source);
            }
        }
        /// <summary>
        /// 暂停播放
        /// </summary>
        public void Pause()
        {
            if (State == SoundState.Playing)
            {
                AL.SourcePause(source);
            }
        }
        /// <summary>
        /// 准备音源
        /// </summary>
        public void Initialize()
        {
            // Creates a new source each time it is called, and Play calls it only while State is
            // None.
            this.source = AL.GenSource();
            AL.Source(source, ALSourcef.Gain, (float)volume);
            for (int i = 0; i < buffers.Length; i++)
            {
                buffers[i] = AL.GenBuffer();
            }
            OnLoad(EventArgs.Empty);
        }
        /// <summary>
        /// 开始播放
        /// </summary>
        public void Play()
        {
            // None and Stopped both fall through to Initial, so the queue is always filled from
            // empty before playback starts. Playing has no case, so calling Play again during
            // playback does nothing.
            switch (State)
            {
                case SoundState.None:
                    Initialize();
                    goto case SoundState.Initial;
                case SoundState.Stopped:
                    Rewind();
                    goto case SoundState.Initial;
                case SoundState.Initial:
                    // Queues up to four chunks. If the first chunk is null, SourcePlay runs with
                    // an empty queue.
                    foreach (int buffer in this.buffers)
                    {
                        byte[] data = RetrieveNewBuffer();
                        if (data == null)
                        {
                            break;
                        }
                        AL.BufferData(buffer, new SoundData(Format, data));
                        AL.SourceQueueBuffer(source, buffer);
                    }
                    AL.SourcePlay(source);
                    break;
                // Resumes from the paused position without touching the queue.
                case SoundState.Paused:
                    AL.SourcePlay(source);
                    break;
            }
        }
        /// <summary>
        /// 停止播放
        /// </summary>
        public void Stop()
        {
            if (State == SoundState.None)
            {
                return;
            }
            AL.SourceStop(source);
            // After SourceStop every queued buffer counts as processed, so all of them can be
            // unqueued.
            this.ClearBuffers();
        }
        /// <summary>
        /// 重新开始
        /// </summary>
        public void Rewind()
        {
            if (State == SoundState.None)
            {
                return;
            }
            AL.SourceStop(source);
            this.ClearBuffers();
            // Rewind returns the source to the Initial state, which Play then treats as a fresh
            // start, and the data to its beginning.
            AL.SourceRewind(this.source);
            // A hook for subclasses to reset their data position. The base class does nothing
            // here.
            OnRewind(EventArgs.Empty);
        }
        private void ClearBuffers()
        {
            // Unqueues as many buffers as the source reports queued.
            AL.SourceUnqueueBuffers(this.source, GetOutValue<int>((out int rt) =>
                {
                    AL.GetSource(source, ALGetSourcei.BuffersQueued, out rt);
                }));
        }
        /// <summary>
        /// 申请缓冲数据
        /// </summary>
        /// <returns></returns>
        private byte[] RetrieveNewBuffer()
        {
            // Uses new arguments on each request, so Buffer stays null unless a handler sets it.
            // With several handlers, the last value assigned is used.
            RetrieveBufferEventArgs args = new RetrieveBufferEventArgs();
            OnRetrieveBuffer(args);
            return args.Buffer;
        }

        protected virtual void OnLoad(EventArgs e)
        {
            if (Load != null)
            {
                Load(this, e);
            }
        }
        protected virtual void OnRewind(EventArgs e)
        {
        }
        protected virtual void OnRetrieveBuffer(RetrieveBufferEventArgs e)
        {
            if (RetrieveBuffer != null)
            {
                RetrieveBuffer(this, e);
            }
        }
        protected virtual void OnDisposing(EventArgs e)
        {
            if (Disposing != null)
            {
                Disposing(this, e);
            }
        }

        /// <summary>
        /// Lets AL getters that return through out parameters be used as expressions via
        /// GetOutValue.
        /// </summary>
        private delegate void OutAction<T>(out T rt);
        private T GetOutValue<T>(OutAction<T> action)
        {
            T t;
            action(out t);
            return t;
        }

        #region IDisposable 成员

        public void Dispose()
        {
            // Raised before any OpenAL object is released, so handlers can still query the player.
            OnDisposing(EventArgs.Empty);
            if (AL.IsSource(source))
            {
                if (State != SoundState.Stopped)
                {
                    AL.SourceStop(source);
                }
                AL.DeleteSource(source);
            }
            if (buffers != null)
            {
                foreach (int buffer in buffers)
                {
                    // Skips names that are not valid buffers, such as the zeros left when
                    // Initialize never ran.
                    if (AL.IsBuffer(buffer))
                    {
                        AL.DeleteBuffer(buffer);
                    }
                }
            }

            // Clearing these fields makes a second Dispose skip both release steps.
            this.source = 0;
            this.buffers = null;
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~StreamingPlayer()
        {
            this.Dispose();
        }
    }
    /// <summary>
    /// A RetrieveBuffer handler sets Buffer to the next chunk of data in the player's Format, or
    /// leaves it null to signal the end of the data.
    /// </summary>
    public class RetrieveBufferEventArgs : EventArgs
    {
        public byte[] Buffer { get; set; }
    }
}

/*
 * Describes a section of a decoder's samples, either by start and end frame or as the whole sound,
 * and links sections into a play order through NextPart. The bounds are stored as given; Start,
 * End and Length clip them against the decoder only while it is open and not disposed, so a part
 * can be built before its decoder is opened. Binding a part to a Sound forwards that sound's
 * end-of-part notifications, and each part raises EndOfPart only for notifications that name it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace SounDecoder.Sounds
{
    /// <summary>
    /// Represents a part of sound data from a <see cref="SoundDecoder">sound decoder</see>.
    /// </summary>
    /// <remarks>
    /// <seealso cref="Sound.AddPart"/>
    /// </remarks>
    public class SoundPart
    {
        /// <summary>
        /// Represents the special <see cref="SoundPart.Start">start</see> and
        /// <see cref="SoundPart.End">end</see> offset of a whole sound logically.
        /// </summary>
        public const long WholeOffset = -1;

        /// <summary>
        /// Initializes a whole <c>SoundPart</c> of the given decoder.
        /// </summary>
        /// <param name="decoder">
        /// The sound decoder that decodes sound data from the source.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// The given sound decoder object is <c>null</c>.
        /// </exception>
        public SoundPart(SoundDecoder decoder)
            : this(decoder, WholeOffset, WholeOffset) { }

        /// <summary>
        /// Initializes a <c>SoundPart</c> of the given decoder and specifies
        /// the <see cref="SoundPart.Start">start</see> and
        /// <see cref="SoundPart.End">end</see> offsets.
        /// </summary>
        /// <param name="decoder">
        /// The sound decoder that decodes sound data from the source.
        /// </param>
        /// <param name="start">The start position of the sound data.</param>
        /// <param name="end">The end position of the sound data.</param>
        /// <exception cref="System.ArgumentNullException">
        /// The given sound decoder object is <c>null</c>.
        /// </exception>
        public SoundPart(SoundDecoder decoder, long start, long end)
            : this(decoder, start, end, null) { }

        /// <summary>
        /// Initializes a whole <c>SoundPart</c> of the given decoder with playback
        /// relationship indication to the next sound part.
        /// </summary>
        /// <param name="decoder">
        /// The sound decoder that decodes sound data from the source.
        /// </param>
        /// <param name="nextPart">
        /// The sound part of which to play sound data in turn after this part is played.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// The given sound decoder object is <c>null</c>.
        /// </exception>
        public SoundPart(SoundDecoder decoder, SoundPart nextPart)
            : this(decoder, WholeOffset, WholeOffset, nextPart) { }

        /// <summary>
        /// Initializes a <c>SoundPart</c> of the given decoder and specifies
        /// the <see cref="SoundPart.Start">start</see> and
        /// <see cref="SoundPart.End">end</see> offsets,
        /// with playback relationship indication to the next sound part.
        /// </summary>
        /// <param name="decoder">
        /// The sound decoder that decodes sound data from the source.
        /// </param>
        /// <param name="start">The start sample of the sound data.</param>
        /// <param name="end">
        /// The end position of the sound data, as the index of the next sample
        /// to the last sample.
        /// </param>
        /// <param name="nextPart">
        /// The sound part of which to play sound data in turn after this part is played.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// The given sound decoder object is <c>null</c>.
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Attempted to set <c>Start</c> or <c>End</c> to a wrong value
        /// (e.g. start is greater than end).
        /// </exception>
        /// <remarks>
        /// If the start and end points are not logically
        /// within the bound of the sound decoder, both will be clipped.
        /// </remarks>
        public SoundPart(SoundDecoder decoder, long start, long end, SoundPart nextPart)
        {
            // check for input:
            if (decoder == null) throw new ArgumentNullException();
            // The check applies once either bound is given, so a mixed pair is refused: start -1
            // with end 100 fails start < 0, and start 10 with end -1 fails end < start.
            if (start != WholeOffset || end != WholeOffset)
            {
                // End may equal start, which gives an empty part.
                if (start < 0 || end < start)
                    throw new ArgumentOutOfRangeException();
            }

            // assign properties and fields:
            this.Decoder = decoder;
            // Bounds are stored without clipping because the decoder may not be open yet; the
            // getters clip them later.
            this.Start = start;
            this.End = end;
            this.Sound = null;
            // This class only stores the link; the public setter can replace it later.
            this.NextPart = nextPart;
        }

        /// <summary>
        /// Gets the decoder that decodes sound data from this part.
        /// </summary>
        /// <value>The sound decoder that decodes sound data from this part.</value>
        public SoundDecoder Decoder { get; protected set; }

        private long start;

        /// <summary>
        /// Gets the start point of this sound part, in PCM samples.
        /// If this is a whole sound part, 0 is returned.
        /// </summary>
        /// <value>
        /// The start point of this <c>SoundPart</c> object with quantization error:
        /// one PCM sample at most.
        /// </value>
        /// <remarks>
        /// <para>
        /// The returned value may be smaller than the setting value if that value is
        /// greater than the length of the sound data of the result, <see cref="Length"/>
        /// property will return zero in this case.
        /// </para>
        /// </remarks>
        public long Start
        {
            get
            {
                // Only an open, undisposed decoder has a readable Length, so clipping happens only
                // then; otherwise the stored value is returned, which is -1 for a whole part.
                if (Decoder.Opened && (!Decoder.Disposed))
                {
                    if (IsWhole) return 0;

                    // A start past the sound is pulled back to Decoder.Length: with start 1500 and
                    // a 1000-frame decoder, Start reads 1000.
                    return Math.Min(start, Decoder.Length);
                }

                return this.start;
            }
            protected set
            {
                this.start = value;
            }
        }

        private long end;

        /// <summary>
        /// Gets the end point of this sound part.
        /// If this is a whole sound part, the length of sound samples in the decoder
        /// will be returned.
        /// </summary>
        /// <value>
        /// The end point of this <c>SoundPart</c> object with quantization error:
        /// one PCM sample at most.
        /// </value>
        /// <remarks>
        /// <para>
        /// The returned value may be smaller than the setting value if that value is
        /// greater than the length of the sound data of the result, <see cref="Length"/>
        /// property will return zero in this case.
        /// </para>
        /// </remarks>
        public long End
        {
            get
            {
                if (Decoder.Opened && (!Decoder.Disposed))
                {
                    // Both whole and explicit parts are bounded by Decoder.Length: with end
                    // 5000 and a 1000-frame decoder, End reads 1000.
                    if (IsWhole) return Decoder.Length;

                    return Math.Min(end, Decoder.Length);
                }

                return this.end;
            }
            protected set
            {
                this.end = value;
            }
        }

        /// <summary>
        /// Gets the length of sound data of this part, in PCM samples.
        /// </summary>
        /// <value>The length of sound data of this part, in PCM samples with quantization error
        /// one PCM sample at most.</value>
        /// <remarks>
        /// <see cref="SoundDecoder.Format"/> provides the format and
        /// <see cref="SoundFormat.BlockAlign"/> provides the size of each PCM sample.
        /// </remarks>
        public long Length
        {
            get
            {
                // Without an open decoder a whole part has no known size, so -1 is returned
                // instead of the 0 the raw bounds would give; an explicit part still reports its
                // stored end minus start.
                if (IsWhole && (!Decoder.Opened || Decoder.Disposed))
                    return -1;

                // Example: start 50 and end 5000 on an open 1000-frame decoder give 1000 - 50 =
                // 950.
                return this.End - this.Start;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this is a whole sound part.
        /// </summary>
        /// <value>
        /// <c>true</c> if this sound part's start and end points are logically the same
        /// as the bounds of the sound decoder; otherwise, <c>false</c>.
        /// </value>
        public bool IsWhole
        {
            // Tested on the raw fields rather than the clipped properties, so the answer does not
            // depend on the decoder's state.
            get { return this.start == WholeOffset && this.end == WholeOffset; }
        }

        /// <summary>
        /// Gets the sound player object to which this sound part is bound,
        /// or <c>null</c> if this sound part is not bound to any sound player.
        /// </summary>
        /// <returns>The bound sound player object.</returns>
        public Sound Sound { get; private set; }

        /// <summary>
        /// Binds this part to the given sound player. Then you can actually play this part
        /// using that sound player.
        /// </summary>
        /// <param name="sound">The sound player to which this part binds.</param>
        /// <exception cref="System.ArgumentNullException">
        /// The sound player object is <c>null</c>.
        /// </exception>
        public void Bind(Sound sound)
        {
            // check for input:
            if (sound == null)
                throw new ArgumentNullException();

            // if this part has been bound to given sound player, do nothing:
            if (sound == Sound) return;

            // check for whether this part has been bound to another sound player:
            if (Sound != null)
                throw new InvalidOperationException();

            // A part binds to one sound for its lifetime: binding the same sound again returned
            // above, and binding another one throws, so the handler below is attached at most
            // once.
            this.Sound = sound;
            sound.Bind(this.Decoder);

            // The sound raises EndOfPart for any of its parts, and OnEndOfPart filters on the part
            // named in the event data, so only the matching part raises its own event.
            sound.EndOfPart += delegate(Object sender, EndOfPartEventArgs e)
            {
                OnEndOfPart(e);
            };
        }

        /// <summary>
        /// Gets or sets the next sound part that is played after this sound part,
        /// in the relationship of playback,
        /// or <c>null</c> if no any other sound part directly leads playback after
        /// this sound part.
        /// </summary>
        /// <value>
        /// The next sound part to playback;
        /// or <c>null</c> if no any other sound part directly leads playback.
        /// </value>
        public SoundPart NextPart { get; set; }

        private EventHandler endOfPart;

        /// <summary>
        /// End of this sound part is reached while playback.
        /// </summary>
        public event EventHandler EndOfPart
        {
            // Synchronized accessors lock on this instance, so concurrent subscriptions and
            // removals do not lose each other's handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { endOfPart += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { endOfPart -= value; }
        }

        /// <summary>
        /// Raises the <see cref="EndOfPart"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected void OnEndOfPart(EndOfPartEventArgs e)
        {
            // Notifications naming other parts bound to the same sound are ignored here.
            if (e.Part == this)
            {
                // Handlers receive the EndOfPartEventArgs through the plain EventHandler
                // signature, so a subscriber must cast e to read the part.
                if (endOfPart != null)
                    endOfPart.Invoke(this, e);
            }
        }
    }

    /// <summary>
    /// Contains event data for the event <see cref="Sound.EndOfPart"/>.
    /// </summary>
    public class EndOfPartEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EndOfPartEventArgs"/> class.
        /// </summary>
        public EndOfPartEventArgs(SoundPart part)
        {
            // OnEndOfPart compares this part by reference to decide whether to raise its event.
            this.Part = part;
        }

        public SoundPart Part { get; private set; }
    }
}

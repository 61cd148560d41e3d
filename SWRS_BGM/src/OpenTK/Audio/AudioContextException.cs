/*
 * Exception for audio context failures, optionally carrying a message passed to Exception.
 */
namespace OpenTK.Audio
{
    using System;

    public class AudioContextException : Exception
    {
        public AudioContextException()
        {
        }

        public AudioContextException(string message) : base(message)
        {
        }
    }
}

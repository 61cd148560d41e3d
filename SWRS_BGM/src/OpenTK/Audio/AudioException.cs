/*
 * Defines a general audio exception type and a device-specific subtype that derives from it, each
 * constructible with or without a message.
 */
using System;

namespace OpenTK.Audio
{
    public class AudioException : Exception
    {
        public AudioException() { }
        public AudioException(string message) : base(message) { }
    }

    public class AudioDeviceException : AudioException
    {
        public AudioDeviceException() { }
        public AudioDeviceException(string message) : base(message) { }
    }
}

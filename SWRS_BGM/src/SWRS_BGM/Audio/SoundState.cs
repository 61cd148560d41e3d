namespace SWRS_BGM.Audio
{
    /// <summary>
    /// A player's state: None without a source, else the OpenAL source state it reads.
    /// </summary>
    public enum SoundState
    {
        None = 0,
        Initial = 0x1011,
        Playing = 0x1012,
        Paused = 0x1013,
        Stopped = 0x1014
    }

    /// <summary>
    /// The container of a file: Auto lets SoundDecoder.Identify choose from its signature.
    /// </summary>
    public enum FileFormat
    {
        Auto = 0,
        MpegAudio
    }
}

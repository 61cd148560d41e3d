namespace SWRS_BGM
{
    /// <summary>
    /// The unit of a track's loop point.
    /// </summary>
    public enum LoopUnits
    {
        Seconds,
        Samples
    }
}

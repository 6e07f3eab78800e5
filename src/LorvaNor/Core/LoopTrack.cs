namespace LorvaNor.Core
{
    /// <summary>
    /// One loop laid in a song row; muting it keeps its length as silence.
    /// </summary>
    public class LoopTrack
    {
        public bool mute;
        public bool selected;
    }
}

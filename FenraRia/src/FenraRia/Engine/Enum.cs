namespace FenraRia.Engine
{
    /// <summary>
    /// Enumeration for text effect of TextItem.
    /// </summary>
    public enum TextEffect
    {
        None = 0,		//corspond to value 0 in adfo
        Crawl = 1,		//corspond to value 1 in adfo
        Scroll = 2		//corspond to value 2 in adfo
    }

    /// <summary>
    /// Enumeration for text speed of TextItem.
    /// </summary>
    public enum TextSpeed
    {
        /// <summary>
        /// Slow is 0, so a TextSpeed left unset reads as Slow.
        /// </summary>
        Slow = 0,
        Normal = 1,
        Fast = 2
    }

    /// <summary>
    /// Enumeration for transition type of MediaItem.
    /// </summary>
    public enum TransitionType
    {
        PushLeft = 0,
        PushRight = 1,
        PushTop = 2,
        PushBottom = 3,
        /// <summary>
        /// None is 4, not 0, so a TransitionType left at its default is PushLeft rather than None.
        /// </summary>
        None = 4
    }
}

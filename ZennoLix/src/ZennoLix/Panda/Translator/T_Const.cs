namespace ZennoLix.Panda.Translator
{
    /// <summary>
    /// Enumeration of media type
    /// </summary>
    enum T_MediaType
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 names no media type.
        /// </summary>
        T_IMAGE = 1,
        T_TEXT,
        T_TEXTSTREAM,
        T_VIDEO,
        T_AUDIO,
        T_REF
    }

    /// <summary>
    /// Enumeration of tag container type
    /// </summary>
    enum T_TimeContainerType
    {
        T_SEQ = 1,
        T_PAR,
        T_EXCL
    }

    /// <summary>
    /// How T_SMILUtil.toXML writes the document: T_PRETTYXML indents it.
    /// </summary>
    enum T_XmlOutputMethod
    {
        T_PRETTYXML = 1
    }
}

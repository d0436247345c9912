namespace Microsoft.OBNORA.DataContract
{
    /// <summary>
    /// Enumeration of REDMode
    /// </summary>
    public enum REDMode
    {
        /// <summary>
        /// Values are implicit: Read is 0 and the default, Write is 1.
        /// </summary>
        Read,
        Write
    }
}

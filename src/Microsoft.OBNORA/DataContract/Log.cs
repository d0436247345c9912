namespace Microsoft.OBNORA.DataContract
{
    using Microsoft.OBNORA.Serialization;

    /// <summary>
    /// This is the base class for all Logs.
    /// </summary>
    [DataContract(Name = "item")]
    public class Log : Item
    {
        /// <summary>
        /// Constructor for a log
        /// </summary>
        public Log()
        {
        }
    }
}

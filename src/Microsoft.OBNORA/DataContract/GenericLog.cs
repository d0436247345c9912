namespace Microsoft.OBNORA.DataContract
{
    using Microsoft.OBNORA.Serialization;

    /// <summary>
    /// Generic log to be used internally by other tools.
    /// </summary>
    [DataContract(Name = "item")]
    public class GenericLog : Log
    {
        /// <summary>
        /// Required: writing a log without a message throws.
        /// </summary>
        private string message;

        /// <summary>
        /// Constructor of a genericLog.
        /// </summary>
        public GenericLog() :
            base()
        {
        }

        /// <summary>
        /// Gets or Sets the Message.
        /// </summary>
        [DataMember(Name = "message", IsRequired = true)]
        public string Message
        {
            get { return this.message; }
            set { this.message = value; }
        }
    }
}

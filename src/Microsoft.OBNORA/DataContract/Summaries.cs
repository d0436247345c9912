namespace Microsoft.OBNORA.DataContract
{
    using System;
    using Microsoft.OBNORA.Serialization;

    /// <summary>
    /// Store the start and end time of this file.
    /// </summary>
    [DataContract(Name = "summaries")]
    public class Summaries : Item
    {
        /// <summary>
        /// Both times default to construction time, so a summary never set is written with start
        /// equal to end.
        /// </summary>
        private DateTime startTime = DateTime.Now;
        private DateTime endTime = DateTime.Now;

        /// <summary>
        /// Constructor of a Summaries.
        /// </summary>
        public Summaries()
            : base()
        {
        }

        /// <summary>
        /// Gets or Sets the StartTime.
        /// </summary>
        [DataMember(Name = "startTime", IsRequired = true)]
        public DateTime StartTime
        {
            get { return this.startTime; }
            set { this.startTime = value; }
        }

        /// <summary>
        /// Gets or Sets the EndTime.
        /// </summary>
        [DataMember(Name = "endTime", IsRequired = true)]
        public DateTime EndTime
        {
            get { return this.endTime; }
            set { this.endTime = value; }
        }
    }
}

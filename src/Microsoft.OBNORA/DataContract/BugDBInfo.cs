namespace Microsoft.OBNORA.DataContract
{
    using Microsoft.OBNORA.Serialization;

    /// <summary>
    /// The Bug DB information.
    /// </summary>
    [DataContract(Name = "bugDBInfo")]
    public class BugDBInfo
    {
        /// <summary>
        /// No member here is required, so null members are left out of the output.
        /// </summary>
        private string application;
        private string product;
        private string domain;
        private string issueType;

        /// <summary>
        /// Gets or Sets the Application.
        /// </summary>
        [DataMember(Name = "application")]
        public string Application
        {
            get { return this.application; }
            set { this.application = value; }
        }

        /// <summary>
        /// Gets or Sets the Domain.
        /// </summary>
        [DataMember(Name = "domain")]
        public string Domain
        {
            get { return this.domain; }
            set { this.domain = value; }
        }

        /// <summary>
        /// Gets or Sets the IssueType.
        /// </summary>
        [DataMember(Name = "issueType")]
        public string IssueType
        {
            get { return this.issueType; }
            set { this.issueType = value; }
        }

        /// <summary>
        /// Gets or Sets the Product.
        /// </summary>
        [DataMember(Name = "product")]
        public string Product
        {
            get { return this.product; }
            set { this.product = value; }
        }
    }
}

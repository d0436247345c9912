namespace Microsoft.OBNORA.DataContract
{
    using System;
    using System.Collections.Generic;
    using Microsoft.OBNORA.Serialization;

    /// <summary>
    /// The Class for a check.
    /// </summary>
    [DataContract(Name = "item")]
    public class Check : Item
    {
        private string issueClass;
        private string issueType;
        private string key;
        private Target targetToAttackSurface;
        private List<Check> dependents;
        /// <summary>
        /// A new check is a failure until its result is set otherwise.
        /// </summary>
        private string result = "FAIL";
        private int? bugID = null;
        /// <summary>
        /// Counts occurrences and starts at one, so an int member is always written.
        /// </summary>
        private int instance = 1;
        private string recommendBugTitle;
        private string reproStep;
        private string note;
        private string toolResult;

        /// <summary>
        /// Constructor for a check.
        /// </summary>
        public Check()
        {
        }

        /// <summary>
        /// Gets or Sets the IssueClass.
        /// </summary>
        [DataMember(Name = "issueClass", IsRequired = true)]
        public string IssueClass
        {
            get { return this.issueClass; }
            set { this.issueClass = value; }
        }

        /// <summary>
        /// Gets or Sets the IssueType.
        /// </summary>
        [DataMember(Name = "issueType", IsRequired = true)]
        public string IssueType
        {
            get { return this.issueType; }
            set { this.issueType = value; }
        }

        /// <summary>
        /// Gets or Sets the Key.
        /// </summary>
        [DataMember(Name = "key", IsRequired = true)]
        public string Key
        {
            get { return this.key; }
            set { this.key = value; }
        }

        /// <summary>
        /// Gets or Sets the TestTarget.
        /// </summary>
        [DataMember(Name = "testTarget", IsRequired = false)]
        public Target TargetToAttackSurface
        {
            get { return this.targetToAttackSurface; }
            set { this.targetToAttackSurface = value; }
        }

        /// <summary>
        /// Dependents storage for the structured elements that belong to the Check
        /// </summary>
        [DataMember(Name = "dependents", IsRequired = false)]
        public List<Check> Dependents
        {
            get { return this.dependents; }
            set { this.dependents = value; }
        }

        /// <summary>
        /// Gets or Sets the Result.
        /// </summary>
        [DataMember(Name = "result", IsRequired = false)]
        public string Result
        {
            get { return this.result; }
            set { this.result = value; }
        }

        /// <summary>
        /// Gets or Sets the ToolResult.
        /// </summary>
        [DataMember(Name = "toolResult", IsRequired = false)]
        public string ToolResult
        {
            get { return this.toolResult; }
            set { this.toolResult = value; }
        }

        /// <summary>
        /// Gets or Sets the BugID.
        /// </summary>
        [DataMember(Name = "bugID", IsRequired = false)]
        public int? BugID
        {
            get { return this.bugID; }
            set { this.bugID = value; }
        }

        /// <summary>
        /// Gets or Sets the RecommendBugTitle.
        /// </summary>
        [DataMember(Name = "recommendBugTitle", IsRequired = false)]
        public string RecommendBugTitle
        {
            get { return this.recommendBugTitle; }
            set { this.recommendBugTitle = value; }
        }

        /// <summary>
        /// Gets or Sets the ReproStep.
        /// </summary>
        [DataMember(Name = "reproStep", IsRequired = false)]
        public string ReproStep
        {
            get { return this.reproStep; }
            set { this.reproStep = value; }
        }

        /// <summary>
        /// Gets or Sets the Note.
        /// </summary>
        [DataMember(Name = "note", IsRequired = false)]
        public string Note
        {
            get { return this.note; }
            set { this.note = value; }
        }

        /// <summary>
        /// Gets or Sets the Instance.
        /// </summary>
        [DataMember(Name = "instance", IsRequired = false)]
        public int Instance
        {
            get { return this.instance; }
            set { this.instance = value; }
        }

        /// <summary>
        /// Determines if an Object is equal to another Object.
        /// </summary>
        /// <param name="obj">The object to compare with</param>
        /// <returns>True or False</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            Check c = obj as Check;
            if (c == null)
            {
                return false;
            }

            // Identity is issue class, issue type and key only. Result, target, bug and notes do
            // not affect equality or hashing.
            return (this.issueClass == c.issueClass) && (this.issueType == c.issueType) && (this.key == c.key);
        }

        /// <summary>
        /// Get a unique value to represent an object.
        /// </summary>
        /// <returns>An hash code number</returns>
        public override int GetHashCode()
        {
            int iClassValue = (this.issueClass != null) ? this.issueClass.GetHashCode() : 0;
            int iTypeValue = (this.issueType != null) ? this.issueType.GetHashCode() : 0;
            int iKeyValue = (this.key != null) ? this.key.GetHashCode() : 0;

            // XOR is symmetric, so swapped values hash alike; Equals still tells them apart. A
            // null part counts as 0.
            return iClassValue ^ iTypeValue ^ iKeyValue;
        }
    }
}

namespace Microsoft.OBNORA.DataContract
{
    using System;
    using Microsoft.OBNORA.Serialization;

    /// <summary>
    /// This is the base class for all of the data contracts Item.
    /// </summary>
    [DataContract(Name = "item")]
    public class Item : IExtensibleDataObject
    {
        private string type;
        private DateTime logTime;
        private ExtensionDataObject extensionDataObjectValue;

        /// <summary>
        /// Constructor for an object.
        /// </summary>
        public Item()
        {
            // Types in the same namespace as RED record their short name; types from other
            // namespaces record the full name so they can be told apart.
            if (this.GetType().Namespace == typeof(RED).Namespace)
            {
                this.Type = this.GetType().Name;
            }
            else
            {
                this.Type = this.GetType().FullName;
            }

            // Local time, set once at construction; it is a value type, so the required check
            // always passes.
            this.logTime = DateTime.Now;
        }

        /// <summary>
        /// Gets or Sets ExtensionData.
        /// </summary>
        public ExtensionDataObject ExtensionData 
        {
            get
            {
                return this.extensionDataObjectValue;
            }

            set
            {
                this.extensionDataObjectValue = value;
            }
        }

        /// <summary>
        /// Gets or Sets the Type.
        /// </summary>
        [DataMember(Name = "type", IsRequired = true)]
        public string Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        /// <summary>
        /// Gets or Sets the LogTime.
        /// </summary>
        [DataMember(Name = "logTime", IsRequired = true)]
        public DateTime LogTime
        {
            get { return this.logTime; }
            set { this.logTime = value; }
        }
    }
}

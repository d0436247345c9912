namespace Microsoft.OBNORA.Serialization
{

    /// <summary>
    /// Retains the data that is unrecognized by a DataContract. 
    /// Required by the <see cref="DataContractSerializer"/> to determine whether round-trip 
    /// serialization is supported for a DataContract.
    /// </summary>
    public interface IExtensibleDataObject
    {
        /// <summary>
        /// When implemented, gets or sets the structure that contains extra data. 
        /// </summary>
        ExtensionDataObject ExtensionData
        {
            // Both accessors are required, so implementers must expose a settable property, never
            // a read-only one.
            get;
            set;
        }
    }
}

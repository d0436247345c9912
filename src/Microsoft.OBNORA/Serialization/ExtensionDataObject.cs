namespace Microsoft.OBNORA.Serialization
{
    using System.Collections.Generic;

    /// <summary>
    /// A dictionary of string, object.
    /// </summary>
    public class ExtensionDataObject
    {
        /// <summary>
        /// The dictionary of string, object for Extentions
        /// </summary>
        public Dictionary<string, object> dictionary = new Dictionary<string,object>();
    }
}

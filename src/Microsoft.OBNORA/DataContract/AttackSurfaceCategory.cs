namespace Microsoft.OBNORA.DataContract
{

    /// <summary>Category of an attack surface.</summary>
    public enum AttackSurfaceCategory
    {
        /// <summary>Clsid</summary>
        Clsid,

        /// <summary>Process</summary>
        Process,

        /// <summary>RPCInterface</summary>
        RPCInterface,

        /// <summary>
        /// Native binary
        /// </summary>
        Binary,

        /// <summary>Registry related</summary>
        Registry,

        /// <summary>IID related</summary>
        IID,

        /// <summary>Moniker related</summary>
        Moniker,

        /// <summary>OperatingSystem</summary>
        OperatingSystem,

        /// <summary>Tool</summary>
        Tool,

        /// <summary>Tool Configuration</summary>
        ToolConfiguration,

        /// <summary>
        /// File registration
        /// </summary>
        FileRegistration,

        /// <summary>Not be categorized</summary>
        Unknown = 100
    }
}

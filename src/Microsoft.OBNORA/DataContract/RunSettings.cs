namespace Microsoft.OBNORA.DataContract
{
    using System;
    using System.Collections.Generic;
    using Microsoft.OBNORA.Serialization;

    /// <summary>
    /// The Class for a run settings.
    /// </summary>
    [DataContract(Name = "settings")]
    public class RunSettings : Item
    {
        private string toolName;
        private string toolVersion;
        private string platformOSName;
        private string platformOSVersion;
        private long fileID;
        private string machineName;
        private string sdlVersion;
        private BugDBInfo bugDBInfo;
        private List<string> contractAssemblies;

        /// <summary>
        /// Constructor for a run settings.
        /// </summary>
        public RunSettings()
        {
            // Machine and OS details are filled in only in Write mode; Read-mode objects start
            // empty and are filled from input.
            if (RED.Mode == REDMode.Write)
            {
                this.machineName = Environment.MachineName;
                // Construction time in ticks, used as the file identifier.
                this.fileID = DateTime.Now.Ticks;
                this.platformOSVersion = Environment.OSVersion.Version.ToString();
                this.platformOSName = Environment.OSVersion.VersionString;

                // The contract assemblies are looked up in the top directory only.
                this.contractAssemblies = Microsoft.OBNORA.ZenLib.Reader.GetContactAssemblies(System.IO.SearchOption.TopDirectoryOnly);
            }
        }

        /// <summary>
        /// Gets or Sets the ToolName.
        /// </summary>
        [DataMember(Name = "toolName", IsRequired = false)]
        public string ToolName
        {
            get { return this.toolName; }
            set { this.toolName = value; }
        }

        /// <summary>
        /// Gets or Sets the ToolVersion.
        /// </summary>
        [DataMember(Name = "toolVersion", IsRequired = true)]
        public string ToolVersion
        {
            get { return this.toolVersion; }
            set { this.toolVersion = value; }
        }

        /// <summary>
        /// Gets or Sets the PlatformOSName.
        /// </summary>
        [DataMember(Name = "platformOSName", IsRequired = true)]
        public string PlatformOSName
        {
            get { return this.platformOSName; }
            set { this.platformOSName = value; }
        }

        /// <summary>
        /// Gets or Sets the PlatformOSVersion.
        /// </summary>
        [DataMember(Name = "platformOSVersion", IsRequired = true)]
        public string PlatformOSVersion
        {
            get { return this.platformOSVersion; }
            set { this.platformOSVersion = value; }
        }

        /// <summary>
        /// Gets or Sets the FileID.
        /// </summary>
        [DataMember(Name = "id", IsRequired = true)]
        public long FileID
        {
            get { return this.fileID; }
            set { this.fileID = value; }
        }

        /// <summary>
        /// Gets or Sets the MachineName.
        /// </summary>
        [DataMember(Name = "machineName", IsRequired = true)]
        public string MachineName
        {
            get { return this.machineName; }
            set { this.machineName = value; }
        }

        /// <summary>
        /// Gets or Sets the SDLVersion.
        /// </summary>
        [DataMember(Name = "sdlVersion", IsRequired = false)]
        public string SDLVersion
        {
            get { return this.sdlVersion; }
            set { this.sdlVersion = value; }
        }

        /// <summary>
        /// Gets or Sets the BugDBInfo.
        /// </summary>
        [DataMember(Name = "bugDBInfo", IsRequired = false)]
        public BugDBInfo BugDBInfo
        {
            get { return this.bugDBInfo; }
            set { this.bugDBInfo = value; }
        }

        /// <summary>
        /// Gets or Sets the ContractAssemblies.
        /// </summary>
        [DataMember(Name = "contractAssemblies", IsRequired = false)]
        public List<string> ContractAssemblies
        {
            get { return this.contractAssemblies; }
            set { this.contractAssemblies = value; }
        }
    }
}

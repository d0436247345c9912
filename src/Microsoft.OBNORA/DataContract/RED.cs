namespace Microsoft.OBNORA.DataContract
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using Microsoft.OBNORA.Serialization;

    /// <summary>
    /// Root of the Element
    /// </summary>
    [DataContract(Name = "RED")]
    public class RED : IExtensibleDataObject
    {
        /// <summary>
        /// Format version of the RED
        /// </summary>
        public static string version = "1.1.0.0000";
        
        /// <summary>
        /// Mode of the tools that use DataContract library. 
        /// Read means this tool will just consume other's outputs.  
        /// Write mode means this tool will generate outputs. 
        /// </summary>
        public static REDMode Mode = REDMode.Write;

        private string versionValue = version;
        private RunSettings runSettings = new RunSettings();
        private Summaries summaries = new Summaries();
        private List<Item> items = new List<Item>();

        /// <summary>
        /// Extra data with no matching member, kept and written back out by the serializer.
        /// </summary>
        ExtensionDataObject extensionDataObjectValue;
        
        /// <summary>
        /// Constructor of a RED.
        /// </summary>
        public RED()
        {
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
        /// Gets or Sets Version.
        /// </summary>
        [DataMember(Name = "version", IsRequired = true)]
        public string Version
        {
            // Starts at the library's format version; a RED read from a file keeps the file's.
            get { return this.versionValue; }
            set { this.versionValue = value; }
        }

        /// <summary>
        /// Gets or Sets RunSettings.
        /// </summary>
        [DataMember(Name = "settings", IsRequired = true)]
        public virtual RunSettings RunSettings
        {
            get { return this.runSettings; }
            set { this.runSettings = value; }
        }

        /// <summary>
        /// Gets or Sets Items.
        /// </summary>
        [DataMember(Name = "items", IsRequired = true)]
        public virtual List<Item> Items
        {
            get { return this.items; }
            set { this.items = value; }
        }

        /// <summary>
        /// Gets or Sets Summaries.
        /// </summary>
        [DataMember(Name = "summaries", IsRequired = true)]
        public virtual Summaries Summaries
        {
            get { return this.summaries; }
            set { this.summaries = value; }
        }

        /// <summary>
        /// Normalize the Key, 
        /// e.g. will transform a file name E:\WinDDK\3790.1830\inc\DriverSpecs.h into 
        /// [ProgramFiles]\WinDDK\ 3790.1830\inc\DriverSpecs.h
        /// </summary>
        /// <param name="environmentVariables">environment variables use Environment.GetEnvironmentVariables</param>
        public void NormalizeKey(IDictionary environmentVariables)
        {
            // Tags are compared in lower case, so environment names match whatever their case.
            List<string> tags = new List<string>(new string[] { "AllUsersProfile", "ProgramFiles", "ProgramFiles(x86)", "PUBLIC", "SystemRoot", "TEMP", "USERPROFILE", "SystemDrive" });
            if (environmentVariables == null)
            {
                throw new ArgumentNullException("environmentVariables");
            }

            for (int i = 0; i < tags.Count; i++)
            {
                tags[i] = tags[i].ToLower(CultureInfo.InvariantCulture);
            }

            ArrayList varLen = new ArrayList();
            ArrayList varName = new ArrayList();
            foreach (DictionaryEntry de in environmentVariables)
            {
                if (tags.Contains(de.Key.ToString().ToLower(CultureInfo.InvariantCulture)))
                {
                    varLen.Add(de.Value.ToString().Length);
                    varName.Add(de.Key.ToString());
                }
            }

            int[] varLenArray = (int[])varLen.ToArray(typeof(int));
            string[] varNameArray = (string[])varName.ToArray(typeof(string));
            // Sorting by value length lets the loop below replace the longest paths first, e.g.
            // USERPROFILE "C:\Users\x" before SystemDrive "C:".
            Array.Sort(varLenArray, varNameArray);

            foreach (Item item in this.items)
            {
                Check check = item as Check;
                if (check != null)
                {
                    // Longest first, so a shorter value that is a prefix of a longer one cannot
                    // break the longer match.
                    for (int i = varNameArray.Length - 1; i >= 0; i--)
                    {
                        // Only Check keys are rewritten. The replacement is "[Name]" with the name
                        // in its environment case.
                        check.Key = this.ReplaceString(check.Key, environmentVariables[varNameArray[i]].ToString(),
                            string.Format(CultureInfo.InvariantCulture, "[{0}]", varNameArray[i]));
                    }
                }
            }

            return;
        }
        private string ReplaceString(string inputStr, string searchStr, string replaceStr)
        {
            return ReplaceString(inputStr, searchStr, replaceStr, 0);
        }

        private string ReplaceString(string inputStr, string searchStr, string replaceStr, int startIndex)
        {
            // Null or empty input or search text is returned unchanged; an empty search would
            // otherwise match everywhere forever.
            if (inputStr == null || inputStr.Length == 0 || searchStr == null || searchStr.Length == 0)
            {
                return inputStr;
            }

            // Matching ignores case, so "c:\windows" matches "C:\Windows".
            int index = inputStr.IndexOf(searchStr, startIndex, StringComparison.InvariantCultureIgnoreCase);
            if (index == -1)
            {
                return inputStr;
            }

            // The search restarts after the inserted text, so a replacement that contains the
            // search text is not matched again.
            return this.ReplaceString(
                inputStr.Remove(index, searchStr.Length).Insert(index, replaceStr), searchStr, replaceStr, index + replaceStr.Length);
        }

    }
}

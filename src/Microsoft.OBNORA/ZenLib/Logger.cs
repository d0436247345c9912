using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.IO;
using System.Xml;
using System.Reflection;

using Microsoft.OBNORA.Serialization;

namespace Microsoft.OBNORA.ZenLib
{
    /// <summary>
    /// This class helps the developer to log from within the MSEC toolset
    /// </summary>
    public class Logger
    {
        #region Log Object

        /// <summary>
        /// Logger for a object with a specified reference repository (for Caching)
        /// </summary>
        /// <param name="logObject">Instance (with DataContractAtribute)</param>
        /// <param name="logStream">Serialized XML output</param>
        /// <param name="referenceCache">Cache for serializer</param>
        public static void Log(object logObject, Stream logStream, Dictionary<string, object> referenceCache)
        {
            // The writer is not closed, so the caller's stream stays open for more entries.
            XmlTextWriter writer = new XmlTextWriter(logStream, Encoding.UTF8);
            Log(logObject, writer, referenceCache);
        }

        /// <summary>
        /// Logger for the object to a file
        /// </summary>
        /// <param name="logObject">Instance (with DataContractAtribute)</param>
        /// <param name="logFile">The file the serialized XML is written to</param>
        public static void Log(object logObject, FileInfo logFile)
        {
            // create directory if it does not exist
            if (!logFile.Directory.Exists)
            {
                logFile.Directory.Create();
            }

            // create the file stream and invoking log with a stream as a parameter
            using (FileStream fileStream = new FileStream(logFile.FullName, FileMode.Create))
            {
                // Everything written here goes to this file alone, and FileMode.Create replaces
                // any earlier contents.
                XmlTextWriter writer = new XmlTextWriter(fileStream, Encoding.UTF8);
                Log(logObject, writer);
                // The writer is closed before the stream so its buffered output reaches the file.
                writer.Close();
                fileStream.Close();
            }
        }

        /// <summary>
        /// Logger for the object
        /// </summary>
        /// <param name="logObject">Instance (with DataContractAtribute)</param>
        /// <param name="logStream">Serialized XML output</param>
        public static void Log(object logObject, Stream logStream)
        {
            XmlTextWriter writer = new XmlTextWriter(logStream, Encoding.UTF8);
            Log(logObject, writer);
        }

        /// <summary>
        /// Gets an Xml reperesentation for a given object instance
        /// </summary>
        /// <param name="logObject">Instance of an object, that has been decorated with DataContract Attribute</param>
        /// <returns>Xml, as a string</returns>
        public static string GetLog(Object logObject)
        { 
            //logger
            MemoryStream stream = new MemoryStream();
            // The XML is built in memory and then read back as a string.
            XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8);
            Log(logObject, writer);

            //Write Stream
            writer.BaseStream.Position = 0;
            // The UTF-8 encoding mark written at the start is detected and removed from the
            // string.
            StreamReader reader = new StreamReader(stream);
            string result = reader.ReadToEnd();

            //close
            writer.Close();

            return result;
        }

        private static void Log(object logObject, XmlTextWriter xmlWriter)
        {
            Log(logObject, xmlWriter, null);
        }

        /// <summary>
        /// Log
        /// </summary>
        /// <param name="logObject">Instance (with DataContractAtribute)</param>
        /// <param name="xmlWriter">Serialized XML output</param>
        /// <param name="referenceCache">Cache for serializer</param>
        private static void Log(object logObject, XmlTextWriter xmlWriter, Dictionary<string, object> referenceCache)
        {
            // Indented output keeps each logged object readable in the shared file.
            xmlWriter.Formatting = Formatting.Indented;

            // Writing it out to the xml stream
            DataContractSerializer ser = new DataContractSerializer(logObject.GetType(), referenceCache);
            // A null logObject throws when GetType is called, before anything is written.
            ser.WriteObject(xmlWriter, logObject);

            xmlWriter.Flush();
            // Both flushes are needed, so the bytes reach the file before other writers append to
            // the same stream.
            xmlWriter.BaseStream.Flush();
        }

        #endregion

        #region Formatted Common Output

        /// <summary>
        /// Use this, when directly dumping a string to the XML
        /// </summary>
        /// <param name="tag">The element name</param>
        /// <param name="logContent">The element content</param>
        /// <param name="stream">The output stream</param>
        public static void WriteEntry(string tag, string logContent, Stream stream)
        {
            StreamWriter writer = new StreamWriter(stream);
            // The tag and content are written as given, without XML escaping, so callers must pass
            // text that is already valid markup.
            writer.WriteLine("<{0}>{1}</{0}>", tag, logContent);
            writer.Flush();
        }

        /// <summary>
        /// Use this, when oping a tag
        /// </summary>
        /// <param name="tag">The element name</param>
        /// <param name="stream">The output stream</param>
        public static void OpenTag(string tag, Stream stream)
        {
            // The writer is flushed but not disposed, because disposing it would close the shared
            // log stream.
            StreamWriter writer = new StreamWriter(stream);
            writer.WriteLine("<{0}>", tag);
            writer.Flush();
        }

        /// <summary>
        /// Use this, when closing a tag
        /// </summary>
        /// <param name="tag">The element name</param>
        /// <param name="stream">The output stream</param>
        public static void CloseTag(string tag, Stream stream)
        {
            StreamWriter writer = new StreamWriter(stream);
            writer.WriteLine("</{0}>", tag);
            writer.Flush();
        }

        /// <summary>
        /// Use this to write out a section with all the properties 
        /// </summary>
        /// <param name="stream">The output stream</param>
        /// <param name="typeName">The name of the DataContract type describing the section</param>
        /// <param name="properties">The properties written to the section</param>
        public static void WriteSection(Stream stream, string typeName, params DictionaryEntry[] properties)
        {
            Hashtable strTable = new Hashtable();

            // Collect the names of the required DataMember properties
            foreach (PropertyInfo pInfo in Type.GetType(typeName).GetProperties())
            {
                foreach (Attribute cAttribute in pInfo.GetCustomAttributes(typeof(DataMemberAttribute), true))
                {
                    DataMemberAttribute dmAttribute = (DataMemberAttribute)cAttribute;
                    if (dmAttribute.IsRequired)
                    {
                        // declare field as required
                        strTable.Add(dmAttribute.Name, false);
                    }
                }
            }

            // Call the write function
            DataContractAttribute[] dcAttributes = (DataContractAttribute[])Type.GetType(typeName).GetCustomAttributes(typeof(DataContractAttribute), true);
            // The element name comes from the first DataContract attribute, not from the type
            // name.
            if (dcAttributes.Length > 0)
                WriteSection(stream, dcAttributes[0].Name, strTable, properties);
            else
                throw new ApplicationException("Missing DataContract");


        }

        private static void WriteSection(Stream stream, string sectionName, Hashtable hashtable, params DictionaryEntry[] properties)
        {
            XmlWriterSettings infoSettings = new XmlWriterSettings();
            // The declaration is left out because the section goes into the middle of an existing
            // document.
            infoSettings.OmitXmlDeclaration = true;

            // Write the section to the stream
            XmlWriter infoWriter = XmlWriter.Create(stream, infoSettings);

            infoWriter.WriteStartElement(sectionName);

            if (properties != null)
            {
                // Print all entries in the properties list
                foreach (DictionaryEntry pair in properties)
                {
                    // Marks the key as supplied. Keys that are not required members are also
                    // added, set to true.
                    hashtable[pair.Key] = true;

                    infoWriter.WriteStartElement(pair.Key.ToString());
                    // A null Value throws here, leaving the section partly written.
                    infoWriter.WriteString(pair.Value.ToString());
                    infoWriter.WriteEndElement();
                }
            }

            // printing ending element for the section
            infoWriter.WriteEndElement();

            // checking to see if all required parameters are in place
            if (hashtable.ContainsValue(false))
            {
                throw new ApplicationException("Missing complusory property");
            }

            infoWriter.Flush();
            infoWriter.Close();
        }



        #endregion
    }
}

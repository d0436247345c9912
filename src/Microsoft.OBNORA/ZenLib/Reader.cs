/*
 * Turns RED XML documents into data contract objects by reflection, matching each child element to
 * a property whose DataMember name equals the element name. GetRed drives the work in three passes
 * over the same source: it checks the root and reads a base RED, then loads contract assemblies
 * named in the settings element, then re-reads settings, items and summaries as the concrete types
 * named in their Type property. ReadObject fills one object and recurses into nested objects and
 * lists, and HandleCyclicReference swaps in an already-read instance through the shared
 * ReferenceCache. The static caches are cleared at the start of each GetRed, so concurrent reads
 * share and reset them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.IO;
using System.Text;
using Microsoft.OBNORA.Serialization;
using Microsoft.OBNORA.DataContract;


namespace Microsoft.OBNORA.ZenLib
{
    public class Reader
    {
        /// <summary>
        /// Maps "TypeFullName_KeyValue" to the first instance read with that key; only the three
        /// lock-guarded helpers at the end of the class touch it after the initializer.
        /// </summary>
        private static Dictionary<string, object> ReferenceCache = new Dictionary<string, object>();
        /// <summary>
        /// Types carrying DataContractAttribute from the loaded contract assemblies; null until
        /// LoadDataContractsAssembly is given a non-empty list, and searched by GetType(String).
        /// </summary>
        private static List<Type> AdditionalREDTypes = null;
        /// <summary>
        /// Type names that GetInstance failed to resolve, so a later item with the same Type skips
        /// the assembly scan; cleared by GetRed.
        /// </summary>
        private static List<string> unresolveTypeNames = new List<string>();

        /// <summary>
        /// Fills instance from the element the reader is on and returns either that instance or a
        /// cached one chosen by HandleCyclicReference. The reader must be positioned on the start
        /// element; the loop ends when it returns to the same depth, which is that element's end
        /// tag.
        /// </summary>
        private static object ReadObject(XmlReader reader, object instance)
        {
            // Depth of the owning element; any later node at this depth can only be its end tag.
            int depth = reader.Depth;

            // Indexes public properties by their DataMember name, so element names must match
            // those names exactly; a property without the attribute is never filled from XML.
            PropertyInfo[] properties = instance.GetType().GetProperties();
            Dictionary<string, PropertyInfo> propertyDictionary = new Dictionary<string, PropertyInfo>();
            foreach (PropertyInfo property in properties)
            {
                DataMemberAttribute[] dataAttributes = (DataMemberAttribute[])property.GetCustomAttributes(typeof(DataMemberAttribute), true);
                if (dataAttributes.Length != 0)
                {
                    // Add throws if two properties share a DataMember name.
                    propertyDictionary.Add(dataAttributes[0].Name, property);
                }
            }

            try
            {
                // Set when ReadInnerXml has already moved onto the next node, so that node is
                // handled without another Read.
                bool reReadFlag = false;
                // Ordinary nodes are reached with Read; when reReadFlag is set the reader already
                // sits on an unprocessed node, so Read is skipped for one turn.
                while (reReadFlag || reader.Read())
                {
                    reReadFlag = false;

                    // Back at the owning element's depth means its end tag, so this object is
                    // complete.
                    if (depth == reader.Depth)
                        break;

                    XmlNodeType nt = reader.NodeType;

                    // Text, whitespace and end tags of deeper elements fall through and are
                    // skipped.
                    if (nt == XmlNodeType.Element)
                    {
                        if (propertyDictionary.ContainsKey(reader.Name))
                        {
                            PropertyInfo prop = propertyDictionary[reader.Name];
                            // Scalar branch: value types, enums and strings are read from the
                            // element's text content.
                            if (prop.PropertyType.IsValueType || prop.PropertyType == typeof(string) || prop.PropertyType.IsEnum)
                            {
                                // A self-closing element has no content to move onto.
                                if (!reader.IsEmptyElement)
                                    reader.Read();

                                // Non-generic scalars are read directly; generic value types other
                                // than Nullable are left unset.
                                if (!prop.PropertyType.IsGenericType)
                                {
                                    if (prop.PropertyType.IsEnum)
                                    {
                                        // Enum text must match a member name, for example "Write"
                                        // for REDMode.Write.
                                        prop.SetValue(instance, Enum.Parse(prop.PropertyType, reader.ReadContentAsString()), null);
                                    }
                                    else if (prop.PropertyType == typeof(string) && (reader.NodeType == XmlNodeType.Whitespace || reader.IsEmptyElement))
                                    {
                                        // An empty or whitespace-only string element becomes
                                        // String.Empty instead of a read failure.
                                        prop.SetValue(instance, String.Empty, null);
                                    }
                                    else
                                    {
                                        // Converts the text to the property's type, for example
                                        // "42" into an int property.
                                        prop.SetValue(instance, reader.ReadContentAs(prop.PropertyType, null), null);
                                    }
                                }
                                else if (prop.PropertyType.FullName.StartsWith("System.Nullable`1"))
                                {
                                    // Nullable handling. For Nullable bool, int, double etc. types
                                    try
                                    {
                                        // Guid values are built from the text with the Guid
                                        // constructor; any other Nullable is read as its
                                        // underlying type. A conversion error is swallowed and the
                                        // property keeps its previous value.
                                        if (prop.PropertyType.GetGenericArguments()[0].FullName == "System.Guid")
                                        {
                                            // Directly set value for Guid type
                                            prop.SetValue(instance, new Guid(reader.ReadContentAsString()), null);
                                        }
                                        else
                                        {
                                            prop.SetValue(instance, reader.ReadContentAs(prop.PropertyType.GetGenericArguments()[0], null), null);
                                        }
                                    }
                                    catch
                                    {
                                        // Ignore the error
                                    }
                                }

                                // A key member of a reference type registers the instance so later
                                // references to the same key can reuse it.
                                DataMemberAttribute[] att = (DataMemberAttribute[])prop.GetCustomAttributes(typeof(DataMemberAttribute), true);
                                if (att.Length > 0 && att[0].IsKey)
                                {
                                    DataContractAttribute[] dataContract = (DataContractAttribute[])instance.GetType().GetCustomAttributes(typeof(DataContractAttribute), true);
                                    if (dataContract.Length != 0 && dataContract[0].IsReference)
                                    {
                                        // For a type whose full name is N.T and whose key reads
                                        // 42, the cache key is "N.T_42".
                                        string keyName = $"{instance.GetType().FullName}_{prop.GetValue(instance, null).ToString()}";
                                        // The first instance read for a key wins; later ones with
                                        // the same key are not stored.
                                        if (!GlobalCyclicCacheContainsKey(keyName))
                                        {
                                            AddGlobalCyclicCache(keyName, instance);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Complex branch: nested objects and lists reuse an existing
                                // property value and only create one when it is null.
                                object value = prop.GetValue(instance, null);
                                if (value == null)
                                {
                                    if (prop.PropertyType.Name == "List`1")
                                    {
                                        // A null argument array makes Activator call the
                                        // parameterless constructor, just as the other branch
                                        // does.
                                        value = Activator.CreateInstance(prop.PropertyType, null);
                                    }
                                    else
                                    {
                                        value = Activator.CreateInstance(prop.PropertyType);
                                    }
                                    // A failed assignment is ignored, but the new value is still
                                    // filled below; it is only lost if the setter rejected it.
                                    try
                                    {
                                        prop.SetValue(instance, value, null);
                                    }
                                    catch (Exception)
                                    {
                                        // Ignore if there's a exception here.
                                    }
                                }

                                // Generic list branch: each child element whose name matches the
                                // item type is read and appended.
                                if ((value is System.Collections.IList) && (value.GetType().IsGenericType))
                                {
                                    // The item element name is the item type's DataContract Name,
                                    // or its plain type name for value types and strings; other
                                    // types without a contract stop the read with an
                                    // ApplicationException that the XmlException handler does not
                                    // catch.
                                    Type listItemType = value.GetType().GetGenericArguments()[0];
                                    DataContractAttribute[] dataContract = (DataContractAttribute[])listItemType.GetCustomAttributes(typeof(DataContractAttribute), true);
                                    string itemName = listItemType.Name;
                                    if (dataContract.Length != 0)
                                    {
                                        itemName = dataContract[0].Name;
                                    }
                                    else if (!listItemType.IsValueType && (listItemType != typeof(string)))
                                    {
                                        throw new ApplicationException("This is not a supported data type");
                                    }

                                    // Depth of the list element; only its direct children at depth
                                    // listDepth + 1 are taken as items.
                                    int listDepth = reader.Depth;

                                    while (reader.Read())
                                    {
                                        // Returning to the list element's depth means its end tag,
                                        // so the list is done.
                                        if (reader.Depth == listDepth)
                                        {
                                            break;
                                        }

                                        if (reader.NodeType == XmlNodeType.Element && reader.Name == itemName && reader.Depth == (listDepth + 1))
                                        {
                                            // Value items use the typed content, strings the
                                            // element text, and contract types a recursive read
                                            // that stops at the item's own end tag.
                                            if (listItemType.IsValueType)
                                            {
                                                (value as System.Collections.IList).Add(reader.ReadElementContentAsObject());
                                            }
                                            else if (listItemType == typeof(string))
                                            {
                                                (value as System.Collections.IList).Add(reader.ReadElementContentAsString());
                                            }
                                            else
                                            {
                                                (value as System.Collections.IList).Add(GetObject(reader, listItemType));
                                            }
                                        }
                                    }

                                }
                                else
                                {
                                    // Nested single object: the recursive read may return a cached
                                    // instance in place of value, and only then is the property
                                    // reassigned.
                                    object valueInstance = ReadObject(reader, value);
                                    if (valueInstance != value)
                                    {
                                        prop.SetValue(instance, valueInstance, null);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Elements with no matching property are kept in ExtensionData by
                            // element name, which requires the instance to implement
                            // IExtensibleDataObject.
                            if ((instance as IExtensibleDataObject).ExtensionData == null)
                            {
                                (instance as IExtensibleDataObject).ExtensionData = new ExtensionDataObject();
                            }

                            string key = reader.Name;
                            // ReadInnerXml keeps the raw child markup and moves the reader past
                            // this element's end tag.
                            string value = reader.ReadInnerXml();
                            if (value != null && value.StartsWith("<![CDATA[") && value.EndsWith("]]>"))
                            {
                                // Strips the 9-character "<![CDATA[" prefix and the 3-character
                                // "]]>" suffix; "<![CDATA[abc]]>" has length 15, so Substring(9,
                                // 3) gives "abc".
                                value = value.Substring(9, value.Length - 12);
                            }
                            // The reader now sits on the following node; if it has a name, such as
                            // the parent's end tag, it must be handled next turn, or the depth
                            // check would never see that end tag.
                            if (!string.IsNullOrEmpty(reader.Name))
                            {
                                reReadFlag = true;
                            }
                            (instance as IExtensibleDataObject).ExtensionData.dictionary.Add(key, value);
                        }
                    }
                }
            }
            catch (XmlException ex)
            {
                // Running off the end of the input is tolerated and the object read so far is
                // kept; any other XML error is rethrown.
                if (!ex.Message.StartsWith("Unexpected end of file has occurred"))
                    throw ex;
            }

            // Reference resolution is applied only once the whole element has been read, so the
            // key property is known.
            return HandleCyclicReference(instance);
        }

        /// <summary>
        /// For types whose DataContract sets IsReference, returns the cached instance this one
        /// refers to, or else the one already cached under its own key; otherwise returns instance
        /// unchanged.
        /// </summary>
        private static object HandleCyclicReference(object instance)
        {
            try
            {
                // Reference types are treated as Item; for any other type the cast throws and the
                // catch keeps the new instance.
                DataContractAttribute[] dataContract = (DataContractAttribute[])instance.GetType().GetCustomAttributes(typeof(DataContractAttribute), true);
                if (dataContract.Length != 0 && dataContract[0].IsReference)
                {
                    //Handle cyclic reference
                    var cyclicRef = (((Item)instance).ExtensionData == null) ? null : ((Item)instance).ExtensionData.dictionary["CyclicReference"];
                    if (cyclicRef != null && GlobalCyclicCacheContainsKey(cyclicRef.ToString()))
                    {
                        instance = GetGlobalCyclicCacheItem(cyclicRef.ToString());
                    }
                    else
                    {
                        // Without an explicit reference, the first key member decides; the cached
                        // entry may be this same instance, registered while its key was read.
                        PropertyInfo[] properties = instance.GetType().GetProperties();
                        foreach (PropertyInfo property in properties)
                        {
                            DataMemberAttribute[] dataAttributes = (DataMemberAttribute[])property.GetCustomAttributes(typeof(DataMemberAttribute), true);
                            if (dataAttributes.Length != 0 && dataAttributes[0].IsKey)
                            {
                                // For a non-generic type, GetType() as text equals its FullName,
                                // so this matches keys built in ReadObject.
                                string keyName = $"{instance.GetType()}_{property.GetValue(instance, null).ToString()}";
                                if (GlobalCyclicCacheContainsKey(keyName))
                                {
                                    instance = GetGlobalCyclicCacheItem(keyName);
                                }
                                // Only the first key member is considered, whether or not its key
                                // was cached.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // If there's error to handle cyclic reference, ignore it and use a new instance
            }

            return instance;
        }

        /// <summary>
        /// Creates a fresh instance of a runtime type with its parameterless constructor and reads
        /// it from the current element.
        /// </summary>
        private static object GetObject(XmlReader reader, Type type)
        {
            return ReadObject(reader, Activator.CreateInstance(type));
        }

        /// <summary>
        /// Generic entry point; T needs a public parameterless constructor, and the result may be a
        /// cached instance rather than the new one.
        /// </summary>
        public static T GetObject<T>(XmlReader reader)
        {
            return (T)ReadObject(reader, Activator.CreateInstance(typeof(T)));
        }

        /// <summary>
        /// Replaces the list of extra contract types; a null or empty list sets it to null. Each
        /// entry is loaded with Assembly.Load, so entries are assembly names, like the full names
        /// GetContactAssemblies returns.
        /// </summary>
        public static void LoadDataContractsAssembly(List<string> contracts)
        {
            if (contracts == null || contracts.Count == 0)
            {
                AdditionalREDTypes = null;
            }
            else
            {
                AdditionalREDTypes = new List<Type>();
                foreach (string fileName in contracts)
                {
                    try
                    {
                        // Assemblies or types that fail to load are skipped silently, so a bad
                        // entry only removes its own types.
                        Assembly asm = Assembly.Load(fileName);
                        foreach (Type type in asm.GetTypes())
                        {
                            try
                            {
                                if (type.GetCustomAttributes(typeof(DataContractAttribute),
                                                             true).Length > 0)
                                {
                                    // Duplicate types across the listed assemblies are kept once.
                                    if (!AdditionalREDTypes.Contains(type))
                                    {
                                        AdditionalREDTypes.Add(type);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                //Ignore this error
                            }
                        }
                    }
                    catch (Exception)
                    {
                        //Ignore this error
                    }
                }
            }
        }

        /// <summary>
        /// Re-reads the element the reader is on as the concrete type named by baseObject's Type
        /// property, when that type can be assigned to T; otherwise returns baseObject unchanged.
        /// </summary>
        public static T GetInstance<T>(XmlReader reader, T baseObject)
        {
            PropertyInfo typeProperty = baseObject.GetType().GetProperty("Type");
            if (typeProperty == null)
            {
                return baseObject;
            }

            // A short name gets the RED namespace; "Foo" becomes
            // "Microsoft.OBNORA.DataContract.Foo".
            string typeName = typeProperty.GetValue(baseObject, null).ToString();
            if (typeName.IndexOf(".") == -1)
            {
                typeName = $"{typeof(Microsoft.OBNORA.DataContract.RED).Namespace}.{typeName}";
            }

            // Names that already failed to resolve are not looked up again.
            if (unresolveTypeNames.Contains(typeName))
            {
                return baseObject;
            }

            // Lookup order: Type.GetType, then the loaded contract types, then a full scan of the
            // application directory and its subdirectories before one more search.
            Type instanceType = Type.GetType(typeName);
            if (instanceType == null)
            {
                instanceType = GetType(typeName);
                if (instanceType == null)
                {
                    LoadDataContractsAssembly(GetContactAssemblies(SearchOption.AllDirectories));
                    instanceType = GetType(typeName);
                }
            }

            // Only a type of the kind asked for is made; any other stays unresolved.
            if (instanceType != null && typeof(T).IsAssignableFrom(instanceType))
            {
                return (T)GetObject(reader, instanceType);
            }

            // Reached when no type was found or it cannot be assigned to T; the name is recorded
            // so later items of that type fall back at once.
            unresolveTypeNames.Add(typeName);
            return baseObject;
        }

        /// <summary>
        /// Linear search of the loaded contract types by full name; null when none match or nothing
        /// is loaded.
        /// </summary>
        private static Type GetType(String instanceTypeName)
        {
            if (AdditionalREDTypes != null && AdditionalREDTypes.Count > 0)
            {
                foreach (var type in AdditionalREDTypes)
                {
                    if (type.FullName == instanceTypeName)
                    {
                        return type;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reads one item element as a concrete item type. The outer XML is copied to a string so
        /// it can be read twice: first as a base Item to learn its Type, then as that type. Any
        /// failure returns null instead of throwing.
        /// </summary>
        public static Item GetItem(XmlReader xmlReader)
        {
            try
            {
                string itemStr = xmlReader.ReadOuterXml();
                Item item = null;
                using (XmlReader reader = XmlReader.Create(new StringReader(itemStr)))
                {
                    // Moves onto the item element, which must be the first node of the copied
                    // markup.
                    reader.Read();
                    item = (Item)GetObject(reader, typeof(Item));
                }
                using (XmlReader reader = XmlReader.Create(new StringReader(itemStr)))
                {
                    reader.Read();
                    item = GetInstance(reader, item);
                }

                return item;
            }
            catch (Exception)
            {
                // Not a valid item xml
                return null;
            }
        }

        /// <summary>
        /// Opens a new reader on a source, so GetRed can read the same string or file several
        /// times.
        /// </summary>
        private delegate XmlReader GetXmlReader(String input);

        /// <summary>
        /// Encodes the XML text as UTF-8 bytes held in memory, and the reader parses them like file
        /// content.
        /// </summary>
        private static XmlReader StringXmlReader(String xml)
        {
            byte[] bytes = new byte[Encoding.UTF8.GetByteCount(xml)];
            Encoder encoder = Encoding.UTF8.GetEncoder();
            encoder.GetBytes(xml.ToCharArray(0, xml.Length), 0, xml.Length, bytes, 0, true);
            return XmlReader.Create(new MemoryStream(bytes));
        }

        private static XmlReader FileXmlReader(String fileName)
        {
            return XmlReader.Create(fileName);
        }

        /// <summary>
        /// Same as GetRed(string) but the argument is the XML text itself.
        /// </summary>
        public static RED GetRedFromXml(String xml)
        {
            return GetRed(xml, StringXmlReader);
        }

        public static RED GetRed(string fileName)
        {
            return GetRed(fileName, FileXmlReader);
        }

        /// <summary>
        /// Reads a whole RED document in three passes, each with a fresh reader on the same source;
        /// mode is Read while it runs and Write again afterwards, even on failure.
        /// </summary>
        private static RED GetRed(string sourceName, GetXmlReader xmlReader)
        {
            RED red = null;
            unresolveTypeNames.Clear();
            // References are resolved within one document.
            ReferenceCache.Clear();
            try
            {
                RED.Mode = REDMode.Read;
                using (XmlReader reader = xmlReader(sourceName))
                {
                    // Error messages name the file path for files; for string input the method
                    // name is used instead of the XML text. On success the reader is left on the
                    // RED element, which GetObject needs.
                    VerifyRED(String.Compare(xmlReader.Method.Name, "FileXmlReader", StringComparison.InvariantCulture) == 0 ? sourceName : xmlReader.Method.Name, reader);
                    red = GetObject<RED>(reader);
                }

                using (XmlReader reader = xmlReader(sourceName))
                {
                    // Second pass: the settings element may list contract assemblies; without such
                    // a list the application directory is scanned, without subdirectories.
                    if (reader.ReadToFollowing("settings"))
                    {
                        List<string> contracts = new List<string>();
                        XmlDocument doc = new XmlDocument();
                        doc.Load(reader.ReadSubtree());
                        XmlNode contractAssemblies = doc.SelectSingleNode("settings/contractAssemblies");
                        if (contractAssemblies == null || contractAssemblies.ChildNodes.Count == 0)
                        {
                            contracts = GetContactAssemblies(SearchOption.TopDirectoryOnly);
                        }
                        else
                        {
                            foreach (XmlNode node in contractAssemblies.SelectNodes("String"))
                            {
                                contracts.Add(node.InnerText);
                            }
                        }
                        // When the document has no settings element, the previously loaded
                        // contract types stay as they were.
                        LoadDataContractsAssembly(contracts);
                    }
                }

                try
                {
                    using (XmlReader reader = xmlReader(sourceName))
                    {
                        if (reader.ReadToFollowing("settings"))
                        {
                            // Third pass: each part is swapped for its concrete type, found in the
                            // types just loaded.
                            red.RunSettings = GetInstance(reader, red.RunSettings);
                        }

                        // Items are replaced by position, so the nth item element in the document
                        // matches red.Items[n] read in the first pass.
                        if (red.Items.Count > 0 && reader.ReadToFollowing("items"))
                        {
                            int itemsDepth = reader.Depth;

                            int idx = 0;
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "item")
                                {
                                    red.Items[idx] = GetInstance(reader, red.Items[idx]);
                                    idx++;
                                }
                                // Returning to the items element's depth means its end tag, so
                                // later elements are not taken as items.
                                if (reader.Depth == itemsDepth)
                                {
                                    break;
                                }
                            }
                        }

                        if (reader.ReadToFollowing("summaries"))
                        {
                            red.Summaries = GetInstance(reader, red.Summaries);
                        }
                    }
                }
                catch (XmlException ex)
                {
                    // As in ReadObject, only an unexpected end of input is tolerated here.
                    if (!ex.Message.StartsWith("Unexpected end of file has occurred"))
                        throw ex;
                }
            }
            finally
            {
                // Reset RED mode back to write
                RED.Mode = REDMode.Write;
            }

            return red;
        }

        /// <summary>
        /// Lists the full names of assemblies next to the RED contract assembly that define at
        /// least one DataContract type.
        /// </summary>
        public static List<string> GetContactAssemblies(SearchOption searchOption)
        {
            List<string> contracts = new List<string>();

            string location = Assembly.GetAssembly(typeof(Microsoft.OBNORA.DataContract.RED)).CodeBase;
            location = location.StartsWith("file:///") ? new Uri(location).LocalPath : Assembly.GetAssembly(typeof(Microsoft.OBNORA.DataContract.RED)).Location;
            ArrayList files = new ArrayList();
            files.AddRange(new FileInfo(location).Directory.GetFiles("*.dll", searchOption));
            files.AddRange(new FileInfo(location).Directory.GetFiles("*.exe", searchOption));

            // Each DLL and EXE is loaded with LoadFrom; one that fails to load, or whose types
            // cannot be listed, is skipped.
            foreach (FileInfo file in files)
            {
                try
                {
                    Assembly asem = Assembly.LoadFrom(file.FullName);
                    foreach (Type type in asem.GetTypes())
                    {
                        try
                        {
                            if (type.GetCustomAttributes(typeof(DataContractAttribute), true).Length > 0)
                            {
                                if (!contracts.Contains(asem.FullName))
                                {
                                    contracts.Add(asem.FullName);
                                    // One contract type is enough to include an assembly, so the
                                    // type scan stops there.
                                    break;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            //Ignore this error
                        }
                    }
                }
                catch (Exception)
                {
                    //Ignore this error
                }
            }

            return contracts;
        }

        /// <summary>
        /// Function is used to verify the xml document has a RED root element
        /// </summary>
        /// <param name="fileName">Red Xml document</param>
        /// <param name="reader">Xml reader for this document</param>
        public static void VerifyRED(string fileName, XmlReader reader)
        {
            // Only the first element counts: the check passes only when the root element is named
            // RED.
            bool isVerifyOk = false;
            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "RED")
                        {
                            isVerifyOk = true;
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any read error, including malformed XML, is reported as a format error naming
                // fileName.
                throw new ApplicationException($"{fileName} is not in xml format");
            }
            if (!isVerifyOk)
            {
                throw new ApplicationException($"{fileName} is not in RED format");
            }
        }

        /// <summary>
        /// Lock-guarded access to ReferenceCache; Add throws on a duplicate key, so callers check
        /// with GlobalCyclicCacheContainsKey first.
        /// </summary>
        private static void AddGlobalCyclicCache(String key, object value)
        {
            lock (ReferenceCache)
            {
                ReferenceCache.Add(key, value);
            }
        }

        private static bool GlobalCyclicCacheContainsKey(String key)
        {
            lock (ReferenceCache)
            {
                return ReferenceCache.ContainsKey(key);
            }
        }

        /// <summary>
        /// The indexer throws when key is absent, so callers check it first.
        /// </summary>
        private static object GetGlobalCyclicCacheItem(String key)
        {
            lock (ReferenceCache)
            {
                return ReferenceCache[key];
            }
        }
    }
}

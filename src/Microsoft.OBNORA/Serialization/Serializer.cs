namespace Microsoft.OBNORA.Serialization
{
    using System;
    using System.Reflection;
    using System.Xml;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// Attribut that defines whether a certain type is a DataContract class 
    /// and can be handled by the serializer
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class DataContractAttribute : Attribute
    {
        /// <summary>
        /// DataContract
        /// </summary>
        public DataContractAttribute()
        {
        }

        /// <summary>
        /// The Name in XSD 
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// If true, repeated objects are written once and later referenced by their key member.
        /// </summary>
        public bool IsReference { get; set; }

        /// <summary>
        /// Data Contract is for Attack Surface Analysis.
        /// </summary>
        public bool QuickAttackSurfaceAnalysis { get; set; }
    }

    /// <summary>
    /// Attribut that defines whether a certain member is a DataMember 
    /// of a DataContract class and can be handled by the serializer
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class DataMemberAttribute : Attribute
    {
        /// <summary>
        /// Attribute that stands for data member
        /// </summary>
        public DataMemberAttribute()
        {
        }

        /// <summary>
        /// The Name in XSD
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// If true, field can't be null, used to construct key
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Key for the circle reference, must be a string, 
        /// and can only have one key
        /// </summary>
        public bool IsKey { get; set; }

        /// <summary>
        /// Data member is to for the Attack Surface analysis.
        /// </summary>
        public bool NoAttackSurfaceAnalysis { get; set; }
    }

    /// <summary>
    /// Serialize object to XML
    /// </summary>
    public class DataContractSerializer
    {
        /// <summary>
        /// Maps "Type_key" names to null; only the presence of a name matters, and the dictionary
        /// may be shared by several serializers.
        /// </summary>
        private Dictionary<string, object> ReferenceCache;
        private Type rootObjectType;

        /// <summary>
        /// DataContractSerializer sharing a reference cache
        /// </summary>
        /// <param name="type">The root object type</param>
        /// <param name="referenceCache">The cache of already written references, or null</param>
        public DataContractSerializer(Type type, Dictionary<string, object> referenceCache)
        {
            this.rootObjectType = type;
            if (referenceCache == null)
            {
                this.ReferenceCache = new Dictionary<string, object>();
            }
            else
            {
                // The given dictionary is kept, not copied, so objects written by one serializer
                // appear as references in the output of another that shares it.
                this.ReferenceCache = referenceCache;
            }
        }

        /// <summary>
        /// Normal DataContractSerializer
        /// </summary>
        /// <param name="type">The root object type</param>
        public DataContractSerializer(Type type)
            : this(type, null)
        {
        }

        /// <summary>
        /// Serialize the object graph
        /// </summary>
        /// <param name="writer">The XML writer</param>
        /// <param name="graph">The object to write</param>
        public void WriteObject(XmlWriter writer, object graph)
        {
            WriteObject(writer, graph, null);
        }

        /// <summary>
        /// Serialize the object graph with a different root name
        /// </summary>
        /// <param name="writer">The XML writer</param>
        /// <param name="graph">The object to write</param>
        /// <param name="name">The element name, or null for the contract name</param>
        public void WriteObject(XmlWriter writer, object graph, string name)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (graph == null)
            {
                throw new ArgumentNullException("graph");
            }

            // Inherited contract attributes are looked up too, but only the first one found gives
            // the element name and the IsReference setting.
            DataContractAttribute[] attributes =
                (DataContractAttribute[])graph.GetType().GetCustomAttributes(typeof(DataContractAttribute), true);

            if (attributes.Length == 0)
            {
                throw new ApplicationException("Can only serialize object with DataContract attribute");
            }

            if (name == null)
            {
                // With no name given, a contract declared without a Name passes null here, so the
                // root type must set Name.
                writer.WriteStartElement(attributes[0].Name);
            }
            else
            {
                writer.WriteStartElement(name);
            }

            //Circle reference handled

            if (attributes[0].IsReference)
            {
                // A reference contract needs exactly one IsKey member, and it must be a string;
                // both rules are checked before anything is written to the cache.
                PropertyInfo[] propertyInfos = graph.GetType().GetProperties();
                object key = null;
                int keyCount = 0;

                // key
                foreach (PropertyInfo pi in propertyInfos)
                {
                    DataMemberAttribute[] dma = (DataMemberAttribute[])pi.GetCustomAttributes(typeof(DataMemberAttribute), true);
                    if (dma.Length != 0 && dma[0].IsKey)
                    {
                        key = pi.GetValue(graph, null);
                        keyCount++;
                        if (pi.PropertyType != typeof(String))
                        {
                            throw new ApplicationException("When data member specify IsKey, property type must be string");
                        }
                    }
                }

                if (keyCount != 1)
                {
                    // There should be one and only one key                
                    throw new ApplicationException("When data contract specify IsCyclic, one and only one member attribute must have IsKey property = true");
                }

                if (key == null)
                {
                    throw new ApplicationException("When data contract specify IsCyclic, key can't be null");
                }

                // The cache name joins the full type name and the key, for example
                // "Microsoft.MSEC.DataContract.Target_C:\a.dll". Equal keys on different types
                // stay distinct.
                string fullName = string.Format(CultureInfo.InvariantCulture, "{0}_{1}", graph.GetType(), key.ToString());
                // The lock makes the check-and-add atomic when several threads share one cache.
                lock (this.ReferenceCache)
                {
                    if (this.ReferenceCache.ContainsKey(fullName))
                    {
                        // A repeat is written as a CyclicReference element and a type element
                        // inside the element already opened, and none of its members are written.
                        writer.WriteStartElement("CyclicReference");
                        writer.WriteString(fullName);
                        writer.WriteEndElement();
                        writer.WriteStartElement("type");
                        writer.WriteString(graph.GetType().Name);
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        return;
                    }
                    else
                    {
                        // The name is recorded before the members are written, so a cycle back to
                        // this object ends as a reference instead of recursing forever.
                        this.ReferenceCache.Add(fullName, null);
                    }
                }
            }

            PropertyInfo[] properties = graph.GetType().GetProperties();

            // Get the GUID property first.  The GUID is used to uniquely identify objects, for example iframe.
            foreach (PropertyInfo pi in properties)
            {
                // GUID is written first whatever the reflection order, so readers find the
                // identifier before the other members.
                if (pi.Name == "GUID")
                {
                    this.HandleProperty(writer, graph, pi);
                    break;
                }
            }

            foreach (PropertyInfo pi in properties)
            {
                if (pi.Name != "GUID")
                {
                    this.HandleProperty(writer, graph, pi);
                }
            }

            writer.WriteEndElement(); // end element
        }

        private void HandleProperty(XmlWriter writer, object graph, PropertyInfo pi)
        {
            DataMemberAttribute[] dma = (DataMemberAttribute[])pi.GetCustomAttributes(typeof(DataMemberAttribute), true);
            if (dma.Length > 0)
            {
                object val = pi.GetGetMethod().Invoke(graph, null);
                // IsRequired only rejects null. A value type such as DateTime is never null and
                // always passes.
                if (dma[0].IsRequired && val == null)
                {
                    throw new ApplicationException("Required field " + pi.Name + " is not set");
                }

                this.WriteProperty(writer, val, dma[0].Name);
            }
            else
            {
                // Members without DataMember are skipped, except an ExtensionDataObject, whose
                // entries become one element each, named by the key.
                if (pi.PropertyType.Name == "ExtensionDataObject")
                {
                    // used to save unknown attribute
                    ExtensionDataObject extensionData = (ExtensionDataObject)pi.GetGetMethod().Invoke(graph, null);
                    if (extensionData != null)
                    {
                        foreach (KeyValuePair<string, object> kvp in extensionData.dictionary)
                        {
                            // Each key must be a valid XML element name, or the writer throws.
                            writer.WriteStartElement(kvp.Key);

                            // Use CData instead of string in case the value includes something like <>&
                            writer.WriteCData(kvp.Value.ToString());
                            writer.WriteEndElement();
                        }
                    }
                }
            }
        }

        private void WriteProperty(XmlWriter writer, object obj, string Name)
        {
            // Optional members that are null write no element at all.
            if (obj == null)
            {
                return;
            }

            DataContractAttribute[] dc = (DataContractAttribute[])obj.GetType().
                GetCustomAttributes(typeof(DataContractAttribute), true);

            if (dc.Length != 0)
            {
                this.WriteObject(writer, obj, Name);
                return;
            }

            // backward supported collections only, not including the nested list
            if (obj.GetType().FullName.StartsWith("System.Collections.Generic.List`1"))
            {
                string childName = null;
                Type[] types = obj.GetType().GetGenericArguments();
                if (types.Length == 1)
                {
                    DataContractAttribute[] itemContract = (DataContractAttribute[])types[0].GetCustomAttributes(typeof(DataContractAttribute), true);
                    if (itemContract.Length == 1)
                    {
                        // Items of a contract type use the contract name; other items get a null
                        // name and fall back to their runtime type name.
                        childName = itemContract[0].Name;
                    }
                }

                // A list member without a name is named by its type, without the generic arity.
                writer.WriteStartElement(Name ?? obj.GetType().Name.Split('`')[0]);
                foreach (object o in (IList)obj)
                {
                    this.WriteProperty(writer, o, childName);
                }

                writer.WriteEndElement();
                return;
            }

            // Normal value types
            try
            {
                if (Name == null)
                {
                    Name = obj.GetType().Name;
                }

                writer.WriteStartElement(Name);

                if (obj.GetType().IsEnum)
                {
                    // Enums are written by member name, not by number. A flags combination gives
                    // its names joined by commas, and a value with no named member its number.
                    writer.WriteValue(obj.ToString());
                }
                else
                {
                    if (obj.GetType().IsValueType && obj.GetType().FullName == "System.Guid")
                    {
                        // Guid goes through ToString because the writer does not accept a Guid in
                        // WriteValue.
                        writer.WriteString(obj.ToString());
                    }
                    else
                    {
                        writer.WriteValue(obj);
                    }
                }

                writer.WriteEndElement();
            }
            catch (Exception e)
            {
                // Any writer failure, such as an unsupported type, is wrapped so the caller sees a
                // single exception type.
                throw new ApplicationException("Not an supported data type", e);
            }
        }
    }
}

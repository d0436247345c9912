/*
 * Declares contract types in the test assembly rather than the library, so the reader must find
 * them either by assembly name or beside the library. Finding and Bundle both reuse the element
 * name "item". Module is written by reference and keyed by its Name, and Unnamed has a member with
 * no given name. The assembly attribute makes all tests run one at a time.
 */
using System;
using System.Collections.Generic;
using Microsoft.OBNORA.DataContract;
using Microsoft.OBNORA.Serialization;
using Xunit;

// LogHelper, Reader, the console and the host's PathStringReplacement are static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    public enum Severity { Low, High }

    /// <summary>A contract type of another assembly, outside the DataContract namespace.</summary>
    [DataContract(Name = "item")]
    public class Finding : Item
    {
        /// <summary>
        /// Being required, a missing Detail makes serialization throw "Required field Detail is not
        /// set".
        /// </summary>
        [DataMember(Name = "detail", IsRequired = true)]
        public string Detail { get; set; }

        [DataMember(Name = "severity")]
        public Severity Severity { get; set; }

        [DataMember(Name = "tags")]
        public List<string> Tags { get; set; }

        /// <summary>
        /// SerializerRules expects this member to be written as the first child element.
        /// </summary>
        [DataMember(Name = "GUID")]
        public Guid? GUID { get; set; }
    }

    [DataContract(Name = "unnamed")]
    public class Unnamed
    {
        [DataMember]
        public List<string> Names { get; set; }
    }

    /// <summary>
    /// With IsReference and Name as the key, a module met again in the same write becomes a
    /// CyclicReference holding the type's full name, "_" and the Name.
    /// </summary>
    [DataContract(Name = "module", IsReference = true)]
    public class Module : Item
    {
        [DataMember(Name = "name", IsRequired = true, IsKey = true)]
        public string Name { get; set; }

        [DataMember(Name = "version")]
        public string Version { get; set; }
    }

    /// <summary>
    /// Bundle holds two modules so that the same instance can be referenced twice.
    /// </summary>
    [DataContract(Name = "item")]
    public class Bundle : Item
    {
        [DataMember(Name = "first")]
        public Module First { get; set; }

        [DataMember(Name = "second")]
        public Module Second { get; set; }
    }
}

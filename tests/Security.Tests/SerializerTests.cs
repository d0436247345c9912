/*
 * Tests of Logger writing contract objects to XML and of Reader.GetObject reading them back. They
 * cover how members are named and written: a GUID, an enum, string lists and an unnamed list. They
 * also cover required members and types with no contract, and repeated references, both within one
 * write and across writes that share a cache. The last test covers the section and tag helpers
 * that build XML in pieces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Microsoft.OBNORA.DataContract;
using Microsoft.OBNORA.Serialization;
using Microsoft.OBNORA.ZenLib;
using Xunit;

namespace Security.Tests
{
    public class SerializerTests
    {
        /// <summary>
        /// GetObject expects the reader already positioned on the object's element, so
        /// MoveToContent skips any declaration first.
        /// </summary>
        private static T Read<T>(string xml)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.MoveToContent();
                return Reader.GetObject<T>(reader);
            }
        }

        [Fact]
        public void LoggedObjectReadsBack()
        {
            // The file lies in a folder that does not exist yet, so Log is expected to create it.
            FileInfo file = new FileInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "check.xml"));
            Check check = new Check { IssueClass = "Binary", IssueType = "GS", Key = "b.dll", BugID = 7 };

            Logger.Log(check, file);

            Check read = Read<Check>(File.ReadAllText(file.FullName));
            file.Directory.Delete(true);
            Assert.Equal(check, read);
            Assert.Equal(7, read.BugID);
            // BugID survives the round trip, and a Result that was never set reads back as "FAIL".
            Assert.Equal("FAIL", read.Result);
        }

        [Fact]
        public void SerializerRules()
        {
            Guid guid = Guid.NewGuid();
            Finding finding = new Finding { Detail = "d", Severity = Severity.High, Tags = new List<string> { "x", "y" }, GUID = guid };

            string xml = Logger.GetLog(finding);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);

            // The GUID is written as the first child; the enum is written by its member name, and
            // each list entry as a String element.
            Assert.Equal("GUID", doc.DocumentElement.FirstChild.Name);
            Assert.Equal(guid.ToString(), doc.DocumentElement.FirstChild.InnerText);
            Assert.Equal("High", doc.SelectSingleNode("item/severity").InnerText);
            Assert.Equal("<String>x</String><String>y</String>", doc.SelectSingleNode("item/tags").InnerXml);
            Finding read = Read<Finding>(xml);
            Assert.Equal(new[] { "x", "y" }, read.Tags);
            Assert.Equal(Severity.High, read.Severity);
            Assert.Equal(guid, read.GUID);

            // A missing required member throws with its name, and an object with no data contract
            // also throws.
            Assert.Equal("Required field Detail is not set", Assert.Throws<ApplicationException>(() => Logger.GetLog(new Finding())).Message);
            Assert.Throws<ApplicationException>(() => Logger.GetLog("no contract"));
            // A list member without a name is named by its type, as other members are.
            doc.LoadXml(Logger.GetLog(new Unnamed { Names = new List<string> { "a" } }));
            // The list member with no name becomes a List element, with String elements inside it.
            Assert.Equal("a", doc.SelectSingleNode("unnamed/List/String").InnerText);
        }

        [Fact]
        public void RepeatedReferenceIsWrittenOnceAndReadAsTheFirstObject()
        {
            Module module = new Module { Name = Guid.NewGuid().ToString(), Version = "1" };
            string xml = Logger.GetLog(new Bundle { First = module, Second = module });

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            // The second reference to the same module is written as a CyclicReference of its
            // type's full name, "_" and Name, with none of its members.
            Assert.Equal(typeof(Module).FullName + "_" + module.Name, doc.SelectSingleNode("item/second/CyclicReference").InnerText);
            Assert.Null(doc.SelectSingleNode("item/second/version"));

            Bundle read = Read<Bundle>(xml);
            Assert.Equal("1", read.First.Version);
            // On reading, the reference resolves to the very object read for First.
            Assert.Same(read.First, read.Second);
        }

        [Fact]
        public void ReferenceCacheIsSharedBetweenStreams()
        {
            // The caller owns this cache and passes it to both calls, so a reference seen in the
            // first write carries over to the second.
            Dictionary<string, object> cache = new Dictionary<string, object>();
            Module module = new Module { Name = Guid.NewGuid().ToString() };
            MemoryStream first = new MemoryStream(), second = new MemoryStream();

            Logger.Log(module, first, cache);
            Logger.Log(module, second, cache);

            Assert.DoesNotContain("CyclicReference", Encoding.UTF8.GetString(first.ToArray()));
            // The first stream holds the full module and the second only its reference.
            Assert.Contains("CyclicReference", Encoding.UTF8.GetString(second.ToArray()));
        }

        [Fact]
        public void SectionsAndTagsAreWritten()
        {
            MemoryStream stream = new MemoryStream();
            Logger.OpenTag("items", stream);
            Logger.WriteEntry("note", "n", stream);
            // WriteSection takes a type's full name and its members as name and value pairs; the
            // expected XML shows the section's element named "target".
            Logger.WriteSection(stream, typeof(Target).FullName, new DictionaryEntry("category", "Binary"), new DictionaryEntry("key", "a.dll"),
                new DictionaryEntry("type", "Target"), new DictionaryEntry("logTime", "2020-01-01T00:00:00"));
            Logger.CloseTag("items", stream);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Encoding.UTF8.GetString(stream.ToArray()));
            Assert.Equal("n", doc.SelectSingleNode("items/note").InnerText);
            Assert.Equal("a.dll", doc.SelectSingleNode("items/target/key").InnerText);

            // Leaving out the other members throws, with the message spelled exactly as asserted
            // here.
            Assert.Equal("Missing complusory property", Assert.Throws<ApplicationException>(() =>
                Logger.WriteSection(new MemoryStream(), typeof(Target).FullName, new DictionaryEntry("category", "Binary"))).Message);
        }
    }
}

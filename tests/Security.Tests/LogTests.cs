/*
 * Tests of LogHelper writing log files and of Reader turning XML back into a RED. The logging
 * tests drive the static LogHelper through Create, OpenItems, output calls, CloseItems and Close,
 * then load the file as XML. The reading tests pass strings to Reader.GetRedFromXml, covering
 * unknown elements, contract types in other assemblies and references. Dispose closes any open log
 * and clears the style sheet, because LogHelper keeps that state between tests.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.OBNORA.DataContract;
using Microsoft.OBNORA.ZenLib;
using Xunit;

namespace Security.Tests
{
    public class LogTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own empty folder, which
        /// Dispose deletes.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("red").FullName;

        public void Dispose()
        {
            // Closing here and clearing the style sheet keeps a test that failed midway from
            // leaving an open log or a style sheet for the next test.
            LogHelper.Close();
            LogHelper.SetXSLT(null);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void TracedLogReadsBackWithTypedItems()
        {
            string file = LogHelper.Create("tool", folder, true);
            LogHelper.Serialize(new RunSettings { ToolName = "tool", ToolVersion = "2.0" });
            LogHelper.OpenItems();
            LogHelper.Serialize(new Check { IssueClass = "Binary", IssueType = "NX", Key = "a.dll", TargetToAttackSurface = new Target { Category = "Binary", Key = "a.dll" } });
            LogHelper.Serialize(new AttackSurface { Category = "Process", Key = "a.exe" });
            // In a traced log, Print and Error output, after formatting with its arguments,
            // becomes GenericLog items in the order written.
            LogHelper.Print("found {0}", 1);
            LogHelper.Error("failed {0}", 2);
            LogHelper.CloseItems();
            LogHelper.Serialize(new Summaries());
            LogHelper.Close();

            // The generated name is the tool name, "-", the machine name and "-", followed by a
            // time part.
            Assert.StartsWith(Path.Combine(folder, "tool-" + Environment.MachineName + "-"), file);
            // Load throws unless the file is well-formed XML, so this checks that every tag was
            // closed.
            new XmlDocument().Load(file);
            RED red = Reader.GetRed(file);
            Assert.Equal("2.0", red.RunSettings.ToolVersion);
            Assert.Equal("a.dll", Assert.IsType<Check>(red.Items[0]).TargetToAttackSurface.Key);
            Assert.Equal("a.exe", Assert.IsType<AttackSurface>(red.Items[1]).Key);
            Assert.Equal("found 1", Assert.IsType<GenericLog>(red.Items[2]).Message);
            Assert.Equal("failed 2", Assert.IsType<GenericLog>(red.Items[3]).Message);
            // Four items in all: the two typed items and the two messages; the summaries are not
            // counted among the items.
            Assert.Equal(4, red.Items.Count);
            Assert.NotNull(red.Summaries);
        }

        [Fact]
        public void UntracedLogAtFixedPathHasStyleSheetAndPrintsToConsoleOnly()
        {
            string file = Path.Combine(folder, "fixed.xml");
            // A style sheet set before Create puts an xml-stylesheet processing instruction ahead
            // of the root element.
            LogHelper.SetXSLT("style.xsl");
            // Create with a full path writes exactly that file, with no tracing.
            LogHelper.Create(file);
            LogHelper.OpenItems();
            StringWriter console = new StringWriter();
            TextWriter output = Console.Out;
            Console.SetOut(console);
            try
            {
                LogHelper.Print("console only");
                // Without tracing, Trace writes neither to the console nor to the file, so only
                // two console lines are expected.
                LogHelper.Trace("nowhere");
                // PrintBreak writes one console line made only of the given character.
                LogHelper.PrintBreak('=');
            }
            finally
            {
                Console.SetOut(output);
            }
            LogHelper.Close();

            string[] lines = console.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("console only", lines[0]);
            Assert.Matches("^=+$", lines[1]);
            Assert.Equal(2, lines.Length);

            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            Assert.Equal("xml-stylesheet", doc.FirstChild.Name);
            // The file holds just the version and an empty items element: Print output stayed on
            // the console and no settings were written.
            Assert.Equal("<version>1.1.0.0000</version><items></items>", doc.DocumentElement.InnerXml);
        }

        [Fact]
        public void CloseEndsOpenItemsSoTheNextLogOpensItsOwn()
        {
            LogHelper.Create(Path.Combine(folder, "first.xml"));
            LogHelper.OpenItems();
            // Close is called with items still open; both files must still load as XML, and the
            // second must hold its own items element.
            LogHelper.Close();
            string second = Path.Combine(folder, "second.xml");
            LogHelper.Create(second);
            LogHelper.OpenItems();
            LogHelper.Serialize(new Check { IssueClass = "c", IssueType = "t", Key = "k" });
            LogHelper.CloseItems();
            LogHelper.Close();

            new XmlDocument().Load(Path.Combine(folder, "first.xml"));
            XmlDocument doc = new XmlDocument();
            doc.Load(second);
            Assert.Equal("k", doc.SelectSingleNode("RED/items/item/key").InnerText);
        }

        [Fact]
        public void TakenNameGetsNumberedFile()
        {
            // The name holds the second, so this second and the next two are all taken first.
            DateTime now = DateTime.UtcNow;
            // The names use the same UTC format as the generated ones, for now and the next two
            // seconds, so Create finds its name taken even if a second passes before it runs.
            string[] taken = Enumerable.Range(0, 3).Select(i => Path.Combine(folder, "tool-" + Environment.MachineName + "-" +
                now.AddSeconds(i).ToString("yy_MM_dd_HH_mm_ss", CultureInfo.InvariantCulture) + ".xml")).ToArray();
            foreach (string name in taken)
            {
                File.WriteAllText(name, "old");
            }

            // Create without the trace flag, naming the file after the tool in the folder.
            LogHelper.Create("tool", folder);
            LogHelper.Close();

            string created = Directory.GetFiles(folder).Single(f => !taken.Contains(f));
            // The new file is one of the taken names with "-1" inserted before ".xml", and none of
            // the old files was overwritten.
            Assert.Contains(created, taken.Select(f => f.Replace(".xml", "-1.xml")));
            Assert.All(taken, f => Assert.Equal("old", File.ReadAllText(f)));
        }

        [Fact]
        public void ReaderRefusesNonXmlAndNonRed()
        {
            // Text that is not XML and XML whose root is not RED throw ApplicationException, each
            // with its own message ending.
            Assert.EndsWith("is not in xml format", Assert.Throws<ApplicationException>(() => Reader.GetRedFromXml("not xml")).Message);
            Assert.EndsWith("is not in RED format", Assert.Throws<ApplicationException>(() => Reader.GetRedFromXml("<log/>")).Message);
        }

        [Fact]
        public void UnknownElementsLandInExtensionDataAndAreWrittenBack()
        {
            // The origin element is no member of AttackSurface, the empty category element is
            // expected to read as "" rather than null, and the key holds a non-ASCII character.
            RED red = Reader.GetRedFromXml("<RED><version>1.1.0.0000</version><settings><type>RunSettings</type></settings><items><item><category /><key>Käse</key><origin>scan</origin>" +
                "<type>AttackSurface</type></item></items></RED>");

            AttackSurface surface = Assert.IsType<AttackSurface>(red.Items.Single());
            Assert.Equal("Käse", surface.Key);
            Assert.Equal("", surface.Category);
            Assert.Equal("scan", surface.ExtensionData.dictionary["origin"]);
            // Writing the surface again puts the unknown element back, with its text as CDATA.
            Assert.Contains("<origin><![CDATA[scan]]></origin>", Logger.GetLog(surface));
        }

        [Fact]
        public void ContractTypeOfAnotherAssemblyIsFoundThroughSettings()
        {
            // The settings list contract assemblies by full name, and each item's type element
            // holds a type's full name.
            string xml = "<RED><version>1.1.0.0000</version><settings><contractAssemblies><String>" + typeof(Finding).Assembly.FullName +
                "</String></contractAssemblies><type>RunSettings</type></settings><items><item><detail>d</detail><type>" +
                typeof(Finding).FullName + "</type></item><item><type>Nowhere.Missing</type></item><item><type>System.Object</type></item></items></RED>";

            RED red = Reader.GetRedFromXml(xml);
            // Without the list, the assemblies beside the library are searched.
            RED besideLibrary = Reader.GetRedFromXml(xml.Replace("<contractAssemblies><String>" + typeof(Finding).Assembly.FullName + "</String></contractAssemblies>", ""));

            Assert.Equal("d", Assert.IsType<Finding>(red.Items[0]).Detail);
            // A type name that no assembly holds leaves the item as a plain Item instead of
            // failing the read.
            Assert.Equal(typeof(Item), red.Items[1].GetType());
            // A type that is no item is not made.
            Assert.Equal(typeof(Item), red.Items[2].GetType());
            Assert.Equal("d", Assert.IsType<Finding>(besideLibrary.Items[0]).Detail);
        }

        [Fact]
        public void SecondDocumentReadsItsOwnReferences()
        {
            // A fresh module name keeps references from other tests, or from an earlier run, from
            // matching this one.
            string name = Guid.NewGuid().ToString();
            Func<string, RED> read = version => Reader.GetRedFromXml("<RED><version>1.1.0.0000</version><settings><contractAssemblies><String>" +
                typeof(Bundle).Assembly.FullName + "</String></contractAssemblies><type>RunSettings</type></settings><items>" +
                Logger.GetLog(new Bundle { First = new Module { Name = name, Version = version } }) + "</items></RED>");

            // The same module name is read twice with different versions; the second document must
            // build its own object rather than reuse the one from the first.
            read("1");
            Assert.Equal("2", Assert.IsType<Bundle>(read("2").Items.Single()).First.Version);
        }

        [Fact]
        public void GetItemReadsOneItem()
        {
            // GetLog of one Check yields a single item element; MoveToContent places the reader on
            // it before GetItem reads it.
            using (XmlReader reader = XmlReader.Create(new StringReader(Logger.GetLog(new Check { IssueClass = "c", IssueType = "t", Key = "k" }))))
            {
                reader.MoveToContent();
                Assert.Equal(new Check { IssueClass = "c", IssueType = "t", Key = "k" }, Reader.GetItem(reader));
            }
        }
    }
}

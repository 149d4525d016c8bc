/*
 * Parses a sample version config, reads one element's text and attribute through path queries,
 * changes the text, writes the tree back out as XML and parses it again to check that every value
 * survives. Paths alternate element names and list indexes, text is stored under "_text", the
 * element name under "_name", and attributes are read with an "@" prefix. The assembly attribute
 * below turns off parallel test runs for the whole test assembly, so tests that share static
 * engine state never run at the same time.
 */
using Init.Update;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class XmlTests
    {
        const string VersionInfo =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
            "<config>\n" +
            "  <ProgramVersion>1.0.0</ProgramVersion>\n" +
            "  <ResourceVersion>1.0.0.5</ResourceVersion>\n" +
            "  <GameLoaderVersion md5=\"ab12\">1.0.2</GameLoaderVersion>\n" +
            "  <ProgressBarBgVersion>1.0.1</ProgressBarBgVersion>\n" +
            "</config>";

        [Fact]
        public void VersionInfoChangedAndWrittenBackParsesToTheSameValues()
        {
            // The returned node sits above the root element, so every path begins with "config".
            XMLNode doc = XMLLoader.Parse(VersionInfo);
            XMLNode loader = doc.GetNode("config>0>GameLoaderVersion>0");
            Assert.Equal("1.0.2", loader["_text"]);
            Assert.Equal("ab12", loader.GetValue("@md5"));

            // Changing "_text" changes what GetXml writes out, as the values read after the second
            // parse show.
            loader["_text"] = "1.0.3";
            XMLNode again = XMLLoader.Parse(doc.GetXml());

            Assert.Equal("config", again.GetNodeList("config")[0]["_name"]);
            Assert.Equal("1.0.0", again.GetNode("config>0>ProgramVersion>0")["_text"]);
            Assert.Equal("1.0.0.5", again.GetNode("config>0>ResourceVersion>0")["_text"]);
            Assert.Equal("1.0.3", again.GetNode("config>0>GameLoaderVersion>0")["_text"]);
            Assert.Equal("ab12", again.GetNode("config>0>GameLoaderVersion>0").GetValue("@md5"));
            Assert.Equal("1.0.1", again.GetNode("config>0>ProgressBarBgVersion>0")["_text"]);
        }
    }
}

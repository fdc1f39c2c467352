/*
 * Checks each device information query against the files it answers from under host.Root. It
 * covers the supported data version, the supported devices per protocol id, the Modbus TCP
 * channels, the protocols and languages listed in module.context, the help documents and the UI
 * messenger. Single asserts that a result holds exactly one string, Load parses it, Ids joins the
 * values an XPath selects, and Inner reads a data file's InnerXml for an exact string compare.
 */
using System.IO;
using System.Xml;
using Xunit;

namespace SystemDevice.Tests
{
    /// <summary>The device information queries the frame sends to the system device (issue 8).</summary>
    public class DeviceInformationTests
    {
        /// <summary>
        /// Queries with this protocol id are expected to answer with the content of
        /// SupportedDevicesByModbusTCP.xml.
        /// </summary>
        private const string ModbusTcpId = "59629A41-285F-11DB-A98B-0800200C9A66";

        [Fact]
        public void InformationQueriesAnswerFromTheirData()
        {
            using (BrickHost host = new BrickHost())
            {
                string data = Path.Combine(host.Root, "data");
                Assert.Equal(Inner(Path.Combine(data, "SystemDeviceModule", "GetSupportedDataVersion.xml")),
                    Single(host.Execute("GetSupportedDataVersion")));
                Assert.Equal(Inner(Path.Combine(data, "SystemDeviceModule", "SupportedDevicesByModbusTCP.xml")),
                    Single(host.Execute("GetSupporteddevices", "<GetSupportedDevicesArgs protocolId=\"" + ModbusTcpId + "\"/>")));
                // An unknown protocol id yields an empty string.
                Assert.Equal("", Single(host.Execute("GetSupporteddevices", "<GetSupportedDevicesArgs protocolId=\"Profibus\"/>")));
                // The channels answer is compared with the raw file text, not with a re-serialized
                // document.
                Assert.Equal(File.ReadAllText(Path.Combine(host.Root, "protocols", "ModbusTCPChannels.xml")),
                    Single(host.Execute("GetModbusTCPChannels")));

                XmlDocument context = new XmlDocument();
                context.Load(Path.Combine(data, "Host", "module.context"));
                // Ids must match in the same order and count; for ids "a" and "b" both sides read
                // "a b ".
                Assert.Equal(Ids(context, "//BrickContext[@brickId='ProtocolsManager']/Protocol/@id"),
                    Ids(Load(host.Execute("GetSupportedProtocols")), "/GetSupportedProtocolsRet/SupportedProtocol/@id"));
                Assert.Equal(Ids(context, "//Languages/Language/@id"),
                    Ids(Load(host.Execute("GetSupportedLanguages")), "/GetSupportedLanguagesRet/LanguageId/@id"));

                XmlDocument help = Load(host.Execute("GetHelpInfo"));
                XmlNodeList documents = help.SelectNodes("/GetHelpInfoRet/HelpDocument");
                // Four help documents are expected, two of them for language 1036 with a label.
                Assert.Equal(4, documents.Count);
                Assert.Equal(2, help.SelectNodes("/GetHelpInfoRet/HelpDocument[@languageId='1036' and @label]").Count);
                foreach (XmlElement document in documents)
                {
                    string path = ((XmlElement)document.SelectSingleNode("File")).GetAttribute("path");
                    // Each help file path must be rooted and the file must exist; the path is the
                    // failure message.
                    Assert.True(Path.IsPathRooted(path) && File.Exists(path), path);
                }

                object[] messenger = host.Execute("GetUIMessenger");
                // The messenger answer is true followed by a non-null object.
                Assert.Equal(true, messenger[0]);
                Assert.NotNull(messenger[1]);
                Assert.DoesNotContain("ERROR", host.Output);
            }
        }

        [Fact]
        public void SupportedDevicesWithoutProtocolIdAnswersEmptyThroughTheFailurePath()
        {
            using (BrickHost host = new BrickHost())
            {
                // A request without a protocolId also yields an empty string.
                Assert.Equal("", Single(host.Execute("GetSupporteddevices", "<GetSupportedDevicesArgs/>")));
            }
        }

        private static string Single(object[] result)
        {
            Assert.NotNull(result);
            // Exactly one element is required before the cast to string.
            Assert.Single(result);
            return (string)result[0];
        }

        private static XmlDocument Load(object[] result)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(Single(result));
            return document;
        }

        /// <summary>
        /// When no node matches, the result is an empty string.
        /// </summary>
        private static string Ids(XmlNode node, string xpath)
        {
            string ids = "";
            foreach (XmlNode id in node.SelectNodes(xpath))
            {
                ids += id.Value + " ";
            }
            return ids;
        }

        private static string Inner(string path)
        {
            XmlDocument document = new XmlDocument();
            document.Load(path);
            return document.InnerXml;
        }
    }
}

/*
 * Drives the system device's protocol services through a BrickHost and checks both the XML text
 * they answer and the Environment attributes they write. The first test selects a protocol, lets
 * the frame write the active protocol item, and switches to a second protocol. It then runs the
 * two-step release: PrepareToReleaseCurrentProtocol, a wait for the OnReadyToReleaseProtocol event
 * in the host output, then ReleaseCurrentProtocol. The second test checks that a refused protocol
 * id leaves the earlier selection and its services in place.
 */
using System.Collections.Generic;
using RENLAVO.SysDev.Architecture;
using Xunit;

namespace SystemDevice.Tests
{
    /// <summary>Choosing and releasing the communication protocol (issue 10).</summary>
    public class ProtocolTests
    {
        /// <summary>
        /// Holds the protocol actually in use; the first test expects it to turn blank when the
        /// chosen protocol has no answering drive.
        /// </summary>
        private const string ActiveProtocolId = "MDL#Environment|CFG#Communication|PRM#ActiveProtocol|ATB#ActiveProtocolId";
        /// <summary>
        /// Receives the frame's write of the activeProtocolId item, and is kept apart from
        /// ActiveProtocolId, which that write leaves alone.
        /// </summary>
        private const string CurrentCommProtocol = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#CurrentCommProtocol";
        /// <summary>
        /// Read as the text "true" or "false"; it tells whether communication is set on the chosen
        /// protocol.
        /// </summary>
        private const string CommunicationSet = "MDL#Environment|CFG#States|CFG#ApplicativeStates|PRM#CommunicationSet|ATB#value";
        private const string ModbusSL = "59629a40-285f-11db-a98b-0800200c9a66";
        private const string ModbusTcp = "59629a41-285f-11db-a98b-0800200c9a66";
        private const string CanOpen = "5acf9421-8950-4d76-845d-0dba019a4944";
        /// <summary>
        /// Ends with "success=", so the character right after it is the opening quote of the value
        /// that WaitReady extracts.
        /// </summary>
        private const string ReadyEvent = "EVENT OnReadyToReleaseProtocol <PrepareToReleaseCurrentProtocolFinished success=";

        [Fact]
        public void SetCurrentProtocolSwapsTheProtocolServicesAndReleaseDropsThem()
        {
            using (BrickHost host = new BrickHost())
            {
                SystemDeviceBrick brick = host.Brick;
                // Before any protocol is chosen no ModbusScan service is registered, so Execute
                // answers null.
                Assert.Null(host.Execute("ModbusScan"));

                // The id is sent upper-cased, yet the next line expects it stored in lower case,
                // so the brick normalises the id before storing it.
                Assert.Equal("<?xml version=\"1.0\"?><SetCurrentProtocolRet accepted=\"true\" />", SetProtocol(host, ModbusTcp.ToUpperInvariant()));
                Assert.Equal(ModbusTcp, Value(brick, ActiveProtocolId));
                Assert.Equal("true", Value(brick, CommunicationSet));
                Assert.NotNull(host.Execute("ModbusScan"));

                // The frame writes the active protocol item (project opening): it lands in CurrentCommProtocol.
                object[] written = host.Execute("ManageItemListService", "Write",
                    "<FDT xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\"><DtmItem fdt:id=\"activeProtocolId\"><fdt:StringData string=\"" + ModbusSL.ToUpperInvariant() + "\"/></DtmItem></FDT>");
                // The first result element lists the item ids the write accepted.
                Assert.Equal(new List<string> { "activeProtocolId" }, written[0]);
                Assert.Equal(ModbusSL, Value(brick, CurrentCommProtocol));
                Assert.Equal(ModbusTcp, Value(brick, ActiveProtocolId));
                Assert.Contains("<DtmItemInfo fdt:id=\"activeProtocolId\" fdt:name=\"activeProtocol\"", Text(host.Execute("ManageItemListService", "Read",
                    "<FDT xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\"><DtmItemSelection fdt:id=\"activeProtocolId\"/></FDT>")));

                // CANopen: its own services replace the Modbus ones; no drive answers on it, so the communication is not set.
                Assert.Contains("accepted=\"true\"", SetProtocol(host, CanOpen));
                Assert.Null(host.Execute("ModbusScan"));
                Assert.NotNull(host.Execute("CANopenScan"));
                // Blank because no drive answers on CANopen, even though the protocol itself was
                // accepted.
                Assert.Equal("", Value(brick, ActiveProtocolId));
                Assert.Equal("false", Value(brick, CommunicationSet));

                Assert.Equal("<?xml version=\"1.0\"?><PrepareToReleaseCurrentProtocolRet ready=\"True\" />",
                    Text(host.Execute("PrepareToReleaseCurrentProtocol")));
                // The ready event is raised asynchronously after the prepare call has returned, so
                // WaitReady polls the output for up to 10 s.
                Assert.Equal("True", WaitReady(host));

                Assert.Equal("<?xml version=\"1.0\"?><ReleaseCurrentProtocolRet released=\"True\" />", Text(host.Execute("ReleaseCurrentProtocol")));
                // After the release no working protocol remains and the CANopen services are
                // removed as well.
                Assert.Null(host.Protocols.GetWorkingPhysicalProtocol());
                Assert.Null(host.Execute("CANopenScan"));
                Assert.DoesNotContain("ERROR", host.Output);
            }
        }

        [Fact]
        public void AnUnknownProtocolIsRefused()
        {
            using (BrickHost host = new BrickHost())
            {
                SystemDeviceBrick brick = host.Brick;
                SetProtocol(host, ModbusTcp);

                // "Profibus" is not a known protocol id; the next line sends the arguments with no
                // protocolId at all.
                Assert.Contains("accepted=\"false\"", SetProtocol(host, "Profibus"));
                Assert.Contains("accepted=\"false\"", Text(host.Execute("SetCurrentProtocol", "<SetCurrentProtocolArgs/>")));
                // Both refusals keep ModbusTcp as the working protocol, and its services stay
                // registered.
                Assert.Equal(ModbusTcp, host.Protocols.GetWorkingPhysicalProtocol());
                Assert.Equal(ModbusTcp, Value(brick, ActiveProtocolId));
                Assert.NotNull(host.Execute("ModbusScan"));
            }
        }

        /// <summary>
        /// Wraps the id in SetCurrentProtocolArgs and returns the single string reply.
        /// </summary>
        private static string SetProtocol(BrickHost host, string protocolId)
        {
            return Text(host.Execute("SetCurrentProtocol", "<SetCurrentProtocolArgs protocolId=\"" + protocolId + "\"/>"));
        }

        /// <summary>
        /// Fails unless the service answered exactly one element; a non-string element makes the
        /// cast throw.
        /// </summary>
        private static string Text(object[] result)
        {
            Assert.NotNull(result);
            return (string)Assert.Single(result);
        }

        private static string Value(SystemDeviceBrick brick, string path)
        {
            return brick.extraDataParametersManager.GetAttribute(path).AsString();
        }

        /// <summary>The success of the OnReadyToReleaseProtocol event, waited for at most 10 s.</summary>
        private static string WaitReady(BrickHost host)
        {
            // The lambda stores the match index on every poll, so once the wait succeeds start
            // holds the event's position.
            int start = -1;
            Assert.True(BrickHost.WaitUntil(() => (start = host.Output.IndexOf(ReadyEvent)) >= 0, 10000), "no OnReadyToReleaseProtocol event");
            // Skips the prefix and the opening quote. For output ending in success="True", rest
            // starts at T and the cut before the next quote yields "True".
            string rest = host.Output.Substring(start + ReadyEvent.Length + 1);
            return rest.Substring(0, rest.IndexOf('"'));
        }
    }
}

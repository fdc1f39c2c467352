/*
 * Sends the frame's settings commands to the system device through a BrickHost and checks where
 * each one lands: Environment attributes, the kernel's user level, the language manager, domain
 * information and function states. Commands go either as text lines through RunLine, whose answers
 * are checked in host.Output, or through Execute, which returns the result array or null. The
 * tests cover accepted values, schema refusals that write nothing, the answers given when
 * mandatory attributes are missing, the mapping of each user level text, and domain informations
 * taken from a replaced Informations.xml. EnvironmentPM finds the system device brick by its
 * element id in the kernel's domain.
 */
using System;
using System.Linq;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Languages;
using KernelInterfaces.Architecture;
using ParametersManager.Architecture;
using RENLAVO.SysDev.Architecture;
using Xunit;

namespace SystemDevice.Tests
{
    /// <summary>The settings the frame hands to the system device (issue 9).</summary>
    public class SettingsTests
    {
        private const string UserInformation = "MDL#Environment|CFG#ProjectInformation|PRM#UserInformation|ATB#";
        private const string ProjectInformation = "MDL#Environment|CFG#ProjectInformation|PRM#ProjectInformation|ATB#";
        private const string ApplicativeStates = "MDL#Environment|CFG#States|CFG#ApplicativeStates|";

        [Fact]
        public void EachSettingFromTheHostChangesWhatItNamesAndIsSeenAfterwards()
        {
            using (BrickHost host = new BrickHost())
            {
                IParametersManagerPort environment = EnvironmentPM(host.Kernel);
                // Before any command, the tool identification, the partial transfer flag and the
                // user level hold the host's defaults.
                Assert.Equal("SystemDeviceHost", environment.GetAttribute(ApplicativeStates + "PRM#FdtToolIdentification|ATB#Name").AsString());
                Assert.Equal("1.0.0.0", environment.GetAttribute(ApplicativeStates + "PRM#FdtToolIdentification|ATB#Version").AsString());
                Assert.Equal("1", environment.GetAttribute(ApplicativeStates + "PRM#FdtToolIdentification|ATB#CetLevel").AsString());
                Assert.Equal("False", host.Kernel.InformationsManager.GetDomainInformation(host.Kernel.DomainId, "partialTransferAllowed"));
                Assert.Equal(UserLevel.APPLICATIVE_ENGINEERING, host.Kernel.UserLevel);

                // The language id reaches the languages manager brick unchanged.
                host.RunLine("SetCurrentLanguage <SetCurrentLanguageArgs languageId=\"1036\"/>");
                Assert.Equal(1036, host.Kernel.ElementsProvider.GetElement<LanguagesManagerBrick>(host.Kernel.DomainId + "#Host#LanguagesManager").CurrentLanguage);

                // The observer level maps to APPLICATIVE_OBSERVER_ON_ACCESIT and disables the
                // EditTopologyDialog function.
                host.RunLine("SetUserInfo <SetUserInfoArgs projectName=\"Line 4\" userName=\"Ann\" userLevel=\"observer\" administrator=\"true\" loginLocation=\"Lyon\"/>");
                Assert.Equal("Line 4", environment.GetAttribute(ProjectInformation + "ProjectName").AsString());
                Assert.Equal("Ann", environment.GetAttribute(UserInformation + "UserName").AsString());
                Assert.True(environment.GetAttribute(UserInformation + "IsAdministrator").AsBoolean());
                Assert.Equal("Lyon", environment.GetAttribute(ProjectInformation + "LoginLocation").AsString());
                Assert.Equal(UserLevel.APPLICATIVE_OBSERVER_ON_ACCESIT, host.Kernel.UserLevel);
                Assert.Equal(false, host.Functions.GetFunctionState("SystemFunctions", "EditTopologyDialog", "Status.enabled"));

                // "System" is the tag held before any SetDtmTag.
                Assert.Equal(new object[] { "System" }, host.Execute("GetDtmTag"));
                // The rest of the line, space included, becomes the tag.
                host.RunLine("SetDtmTag Tank A");
                host.RunLine("SetUserConnectionInfo <Connection port=\"COM3\"/>");
                Assert.Equal(new object[] { "Tank A" }, host.Execute("GetDtmTag"));
                Assert.Equal(new object[] { "<Connection port=\"COM3\"/>" }, host.Execute("GetUserConnectionInfo"));

                environment.GetAttribute(ApplicativeStates + "ATB#ProcessParameterModified").ChangeFrom(this, true);
                // Reading the flag clears it: the first call answers "true", the second "false".
                Assert.Equal(new object[] { "true" }, host.Execute("IsProcessDataModified"));
                Assert.Equal(new object[] { "false" }, host.Execute("IsProcessDataModified"));

                // The answers to these three commands are only checked afterwards, in the
                // collected output.
                host.RunLine("SetDeviceInfo <SetDeviceInfoArgs name=\"Pump\" vendor=\"V\" version=\"2\" date=\"2024-01-01\" descriptor=\"d\"/>");
                host.RunLine("SetSystemGuiLabel <SetSystemGuiLabelArgs label=\"Plant\"/>");
                host.RunLine("EnablePrivateDialog <EnablePrivateDialogArgs enabled=\"false\"/>");
                string output = host.Output;
                // The answers are matched as exact text, including the capitalised "True" of the
                // language answer.
                Assert.Contains("<SetCurrentLanguageRet accepted=\"True\" />", output);
                Assert.Contains("<SetUserInfoRet successed=\"true\" />", output);
                Assert.Contains("<SetDeviceInfoRet accepted=\"true\" />", output);
                Assert.Contains("<SetSystemGuiLabelRet success=\"true\" />", output);
                Assert.Contains("<EnablePrivateDialogRet successed=\"true\" />", output);
                Assert.DoesNotContain("ERROR", output);
            }
        }

        [Fact]
        public void TheSchemasRefuseABadArgumentBeforeAnythingIsWritten()
        {
            using (BrickHost host = new BrickHost())
            {
                // The services manager reports the schema's refusal and answers no result
                Assert.Null(host.Execute("SetUserInfo",
                    "<SetUserInfoArgs projectName=\"P\" userName=\"U\" userLevel=\"observer\" loginTime=\"8:00\" administrator=\"maybe\"/>"));
                Assert.Equal("", EnvironmentPM(host.Kernel).GetAttribute(ProjectInformation + "LoginTime").AsString());
                Assert.Equal(UserLevel.APPLICATIVE_ENGINEERING, host.Kernel.UserLevel);

                // An unknown attribute, a wrong root element and an invalid enabled value are each
                // refused by their schema.
                Assert.Null(host.Execute("SetSystemGuiLabel", "<SetSystemGuiLabelArgs label=\"x\" colour=\"red\"/>"));
                Assert.Null(host.Execute("SetDeviceInfo", "<DeviceInfo name=\"x\"/>"));
                Assert.Null(host.Execute("EnablePrivateDialog", "<EnablePrivateDialogArgs enabled=\"1\"/>"));
                // Exactly four schema error lines, one for each refused call.
                Assert.Equal(4, host.Output.Split('\n').Count(l => l.StartsWith("ERROR Error") && l.Contains(": XmlSchemaValidationException: ")));
            }
        }

        [Fact]
        public void AMissingMandatoryAttributeGivesTheFalseAnswerOrWritesNothing()
        {
            using (BrickHost host = new BrickHost())
            {
                // These arguments pass the schema, but a missing mandatory attribute makes the
                // service answer false; the EnablePrivateDialog answer has no XML declaration.
                Assert.Equal(new object[] { "<?xml version=\"1.0\"?><SetDeviceInfoRet accepted=\"false\" />" },
                    host.Execute("SetDeviceInfo", "<SetDeviceInfoArgs vendor=\"V\"/>"));
                Assert.Equal(new object[] { "<?xml version=\"1.0\"?><SetSystemGuiLabelRet success=\"false\" />" },
                    host.Execute("SetSystemGuiLabel", "<SetSystemGuiLabelArgs/>"));
                Assert.Equal(new object[] { "<EnablePrivateDialogRet successed=\"false\" />" },
                    host.Execute("EnablePrivateDialog", "<EnablePrivateDialogArgs/>"));

                // Without userLevel nothing at all is written: the project name and login location
                // stay empty.
                host.Execute("SetUserInfo", "<SetUserInfoArgs projectName=\"P\" userName=\"U\" loginLocation=\"Lyon\"/>");
                Assert.Equal("", EnvironmentPM(host.Kernel).GetAttribute(ProjectInformation + "ProjectName").AsString());
                Assert.Equal("", EnvironmentPM(host.Kernel).GetAttribute(ProjectInformation + "LoginLocation").AsString());
            }
        }

        [Fact]
        public void EachUserLevelReachesTheKernelAndAnUnknownOneIsAnObserverWithoutForbiddingFunctions()
        {
            using (BrickHost host = new BrickHost())
            {
                // "guest" is not a known level and becomes an observer; "planningEngineer" maps to
                // engineering.
                string[] levels = { "operator", "maintenance", "planningEngineer", "guest" };
                UserLevel[] expected =
                {
                    UserLevel.APPLICATIVE_OPERATOR, UserLevel.APPLICATIVE_MAINTENANCE,
                    UserLevel.APPLICATIVE_ENGINEERING, UserLevel.APPLICATIVE_OBSERVER_ON_ACCESIT
                };
                for (int i = 0; i < levels.Length; i++)
                {
                    host.Execute("SetUserInfo", "<SetUserInfoArgs projectName=\"P\" userName=\"U\" userLevel=\"" + levels[i] + "\"/>");
                    Assert.Equal(expected[i], host.Kernel.UserLevel);
                }
                // Unlike the observer level, an unknown level leaves EditTopologyDialog enabled.
                Assert.Equal(true, host.Functions.GetFunctionState("SystemFunctions", "EditTopologyDialog", "Status.enabled"));
            }
        }

        [Fact]
        public void DomainInformationsOtherThanTheDefaultsReachTheEnvironment()
        {
            // The lambda ignores the file's text and replaces all of it with these two
            // informations.
            using (BrickHost host = BrickHost.OnChangedData("Informations.xml", text =>
                "<Informations><Domain id=\"FDT\"><Information id=\"IsPS3Fdt\" value=\"true\"/>" +
                "<Information id=\"Show/Hide identification area\" value=\"false\"/></Domain></Informations>"))
            {
                IParametersManagerPort environment = EnvironmentPM(host.Kernel);
                Assert.True(environment.GetAttribute(ApplicativeStates + "ATB#IsPS3Fdt").AsBoolean());
                Assert.False(environment.GetAttribute(ApplicativeStates + "ATB#ShowHideIdentificationArea").AsBoolean());
                // The tool name is empty because the replaced file no longer holds the defaults
                // that supplied it.
                Assert.Equal("", environment.GetAttribute(ApplicativeStates + "PRM#FdtToolIdentification|ATB#Name").AsString());
            }
        }

        private static IParametersManagerPort EnvironmentPM(Kernel kernel)
        {
            // The brick's element id joins the domain id with "#SystemDeviceModule#SystemDevice".
            return kernel.ElementsProvider.GetElement<SystemDeviceBrick>(kernel.DomainId + "#SystemDeviceModule#SystemDevice").ExtraDataParametersManager;
        }
    }
}

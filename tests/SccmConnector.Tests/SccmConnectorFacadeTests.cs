using System;
using System.IO;
using System.Linq;

using BraviDor.SccmConnector.Exceptions;
using BraviDor.SccmConnector.Utilities;
using Xunit;

namespace BraviDor.SccmConnector.Tests
{
    public class SccmConnectorFacadeTests
    {
        private static readonly string ServerFolder = Path.Combine(Path.GetTempPath(), "sccm-tests-" + Guid.NewGuid());

        private readonly SccmConnectorFacade _facade = new SccmConnectorFacade();

        static SccmConnectorFacadeTests()
        {
            Directory.CreateDirectory(ServerFolder);
            Environment.SetEnvironmentVariable("WMI_STANDIN_DIR", ServerFolder);
        }

        /// <summary>
        /// Writes a server file of a new host, whose user is admin with password secret.
        /// </summary>
        private static string WriteServer(string namespaces)
        {
            var host = "sccm-" + Guid.NewGuid().ToString("N");
            File.WriteAllText(Path.Combine(ServerFolder, host + ".xml"),
                $"<server user=\"CORP\\admin\" password=\"secret\">{namespaces}</server>");
            return host;
        }

        private static InboundServerVariables Variables(string host, string password = "secret")
        {
            return new InboundServerVariables { ServerUrl = host, UserName = @"CORP\admin", Password = password };
        }

        [Fact]
        public void ConnectToSccmServer_IsTrueForTheServerAndFalseWhereThereIsNone()
        {
            var host = WriteServer(@"<namespace path=""root\sms"" />");

            Assert.True(_facade.ConnectToSccmServer(Variables(host)));
            Assert.False(_facade.ConnectToSccmServer(Variables("no-such-host")));
        }

        [Fact]
        public void ConnectToSccmServer_PropagatesAccessDenied()
        {
            var host = WriteServer(@"<namespace path=""root\sms"" />");

            Assert.Throws<UnauthorizedAccessException>(() => _facade.ConnectToSccmServer(Variables(host, "wrong")));
        }

        [Fact]
        public void GetAllSccmPrograms_ListsProgramsWithPackageNamesThenApplications()
        {
            // SiteCode ABC under root\sms names the site namespace root\sms\site_ABC; the programs
            // are not in package order, and ABC00009 has no SMS_Package.
            var host = WriteServer(@"
                <namespace path=""root\sms""><SMS_ProviderLocation SiteCode=""ABC"" /></namespace>
                <namespace path=""root\sms\site_ABC"">
                  <SMS_Package PackageID=""ABC00001"" Name=""Editor"" />
                  <SMS_Package PackageID=""ABC00002"" Name=""Tools"" />
                  <SMS_Program PackageID=""ABC00002"" ProgramName=""Setup"" />
                  <SMS_Program PackageID=""ABC00009"" ProgramName=""Orphan"" />
                  <SMS_Program PackageID=""ABC00001"" ProgramName=""Setup"" />
                  <SMS_Application CI_ID=""16777531"" LocalizedDisplayName=""Viewer"" PackageID=""ABC00003"" />
                  <SMS_Application CI_ID=""16777532"" LocalizedDisplayName=""Player"" PackageID=""ABC00004"" />
                </namespace>");

            var programs = _facade.GetAllSccmPrograms(Variables(host));

            // Programs come first, in file order, as package name, dash, program name: Tools and
            // Setup give Tools-Setup, and the package-less Orphan gives -Orphan. Applications
            // follow as LocalizedDisplayName-CI_ID.
            Assert.Equal(new[] { "Tools-Setup", "-Orphan", "Editor-Setup", "Viewer-16777531", "Player-16777532" },
                programs.Select(p => p.GetDisplayName()));
            Assert.Equal(new[] { "Tools", null, "Editor", "Viewer", "Player" }, programs.Select(p => p.PackageName));
            Assert.Equal(new[] { "ABC00002", "ABC00009", "ABC00001", "ABC00003", "ABC00004" }, programs.Select(p => p.PackageId));
            // Both Setup programs must still get distinct unique IDs.
            Assert.Equal(programs.Count, programs.Select(p => p.UniqueId).Distinct().Count());
        }

        [Fact]
        public void GetAllSccmPrograms_FailsWithoutProviderLocationOrServer()
        {
            var host = WriteServer(@"<namespace path=""root\sms"" />");

            Assert.Throws<InvalidServerConfigurationException>(() => _facade.GetAllSccmPrograms(Variables(host)));
            // A missing SMS_ProviderLocation is a configuration error, while an absent server file
            // is a connection error.
            Assert.Throws<SccmServerConnectionException>(() => _facade.GetAllSccmPrograms(Variables("no-such-host")));
        }
    }
}

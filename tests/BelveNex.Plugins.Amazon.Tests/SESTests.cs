/*
 * Runs AMSES steps against the emulator to check session handling, identity verification, listing,
 * deletion and send statistics. Helpers build the step strings, and Identities reads the first
 * column of the 'ids' dataset that List fills. An identity verified in one run is still there in
 * later runs, which the variable test relies on.
 */
using System.Linq;
using Xunit;

namespace BelveNex.Plugins.Amazon.Tests
{
    [Collection("emulator")]
    public class SESTests
    {
        private readonly Emulator emulator;

        public SESTests(Emulator emulator)
        {
            this.emulator = emulator;
        }

        /// <summary>
        /// Each call is one separate run of the given steps under the AMSES tag.
        /// </summary>
        private TaskResult Run(string steps) => emulator.Run("AMSES", steps);

        /// <summary>
        /// IDENTITYTYPE defaults to Email; the tests show the 'token' variable is set for domains
        /// and left unset for addresses.
        /// </summary>
        private static string Verify(string identity, string type = "Email") =>
            $"<AMSES ACTIVITY='verify_identity' SESSION='s' IDENTITY='{identity}' IDENTITYTYPE='{type}' RESULTVARIABLE='token'/>";

        private const string List = "<AMSES ACTIVITY='list_identities' SESSION='s' RESULTDATASET='ids'/>";

        private static string Send(string from) =>
            $"<AMSES ACTIVITY='send_email' SESSION='s' FROM='{from}' TO='a@example.net, b@example.net' SUBJECT='Hi' BODY='Hello' RESULTVARIABLE='id'/>";

        /// <summary>
        /// Both dataset names come from quota, so 'before' yields datasets 'before' and
        /// 'before-stats'.
        /// </summary>
        private static string Statistics(string quota) =>
            $"<AMSES ACTIVITY='send_email_statistics' SESSION='s' RESULTDATASET='{quota}' STATISTICSDATASET='{quota}-stats'/>";

        /// <summary>
        /// Casts each first cell to string, so a non-string cell would throw.
        /// </summary>
        private static string[] Identities(TaskResult result) =>
            result.Runner.Datasets["ids"].Rows.Select(r => (string)r[0]).ToArray();

        [Fact]
        public void CreateSessionIsUsedByLaterSteps()
        {
            var result = Run(List).Succeeded();
            Assert.Equal(new[] { "Identity" }, result.Runner.Datasets["ids"].Columns);
        }

        [Fact]
        public void EndSessionForgetsTheConnection()
        {
            // Ending the session first makes the list step fail with exit code 1.
            var result = Run("<AMSES ACTIVITY='end_session' SESSION='s'/>" + List);
            Assert.Equal(1, result.ExitCode);
            Assert.Contains("no session named 's'", result.Output);
        }

        [Fact]
        public void VerifiedAddressIsListedWithoutAToken()
        {
            var result = Run(Verify("listed@example.com") + List).Succeeded();
            Assert.Contains("listed@example.com", Identities(result));
            // Verifying an address leaves no token variable at all, not merely an empty one.
            Assert.False(result.Runner.Variables.ContainsKey("token"));
        }

        [Fact]
        public void ListIdentitiesStoresTheDatasetItLogs()
        {
            // RESULTDATASET '%ds%' expands to 'named', and both the log line and the stored
            // dataset use the expanded name.
            var result = Run("<AMVARIABLE NAME='ds' VALUE='named'/>" + Verify("named@example.com")
                + "<AMSES ACTIVITY='list_identities' SESSION='s' RESULTDATASET='%ds%'/>").Succeeded();
            Assert.Contains("Listing identities into dataset 'named'.", result.Output);
            Assert.Contains(new object[] { "named@example.com" }, result.Runner.Datasets["named"].Rows);
        }

        [Fact]
        public void VerifiedDomainStoresItsToken()
        {
            var result = Run(Verify("token.example", "Domain")).Succeeded();
            Assert.False(string.IsNullOrEmpty(result.Runner.Variables["token"]));
        }

        [Fact]
        public void SendEmailIsCountedForEachRecipient()
        {
            // Statistics are read before and after the send, so earlier sends in the emulator
            // cancel out; one send to two recipients must add 2 attempts.
            var result = Run(Verify("sender@example.com") + Statistics("before") + Send("sender@example.com") + Statistics("after")).Succeeded();
            Assert.False(string.IsNullOrEmpty(result.Runner.Variables["id"]));
            // Column 1 of the single stats row holds the attempt count as a string.
            int Attempts(string name) => int.Parse((string)result.Runner.Datasets[name + "-stats"].Rows.Single()[1]);
            Assert.Equal(2, Attempts("after") - Attempts("before"));
        }

        [Fact]
        public void SendEmailStatisticsGivesTheQuotaAlone()
        {
            var result = Run("<AMVARIABLE NAME='q' VALUE='quota'/><AMSES ACTIVITY='send_email_statistics' SESSION='s' RESULTDATASET='%q%'/>").Succeeded();
            Assert.Equal("200.0", result.Runner.Datasets["quota"].Rows.Single()[0]);
            // Without STATISTICSDATASET only the quota dataset is created, so it is the only key.
            Assert.Equal(new[] { "quota" }, result.Runner.Datasets.Keys);
        }

        [Fact]
        public void DeleteIdentityRemovesIt()
        {
            var result = Run(Verify("gone@example.com") + "<AMSES ACTIVITY='delete_identity' SESSION='s' IDENTITY='gone@example.com'/>" + List).Succeeded();
            Assert.DoesNotContain("gone@example.com", Identities(result));
        }

        [Fact]
        public void SendingFromAnUnverifiedAddressFails()
        {
            // The sender was never verified, so the run fails with PW121 and names the address.
            var result = Run(Send("stranger@example.com"));
            Assert.Equal(1, result.ExitCode);
            Assert.Contains("[PW121]", result.Output);
            Assert.Contains("not verified stranger@example.com", result.Output);
        }

        [Fact]
        public void AnIdentityGivenByAVariableIsVerifiedAndDeleted()
        {
            string variable = "<AMVARIABLE NAME='who' VALUE='variable@example.com'/>";
            var verified = Run(variable + Verify("%who%") + List).Succeeded();
            Assert.Contains("variable@example.com", Identities(verified));
            // This second run verifies nothing, so the identity it deletes must remain from the
            // first run.
            var deleted = Run(variable + "<AMSES ACTIVITY='delete_identity' SESSION='s' IDENTITY='%who%'/>" + List).Succeeded();
            Assert.DoesNotContain("variable@example.com", Identities(deleted));
        }
    }
}

/*
 * Runs AMSQS steps against the emulator to check queue creation, listing, messages, visibility,
 * attributes, permissions and error messages. CreateQueue stores the queue URL in the 'url'
 * variable, and later steps in the same run reach the queue through %url%. SendAndReceive chains
 * create, send and a receive with TIMEOUT 60 into the 'messages' dataset. Later steps read that
 * dataset's ReceiptHandle column as %messages.ReceiptHandle%. Attributes writes the chosen
 * attributes into the 'attributes' variable as name=value pairs.
 */
using System.Linq;
using Xunit;

namespace BelveNex.Plugins.Amazon.Tests
{
    [Collection("emulator")]
    public class SQSTests
    {
        private readonly Emulator emulator;

        public SQSTests(Emulator emulator)
        {
            this.emulator = emulator;
        }

        /// <summary>
        /// Each call is one separate run of the given steps under the AMSQS tag.
        /// </summary>
        private TaskResult Run(string steps) => emulator.Run("AMSQS", steps);

        /// <summary>
        /// An empty TIMEOUT is passed when none is given; the attributes test sets 45 here and
        /// reads it back as VisibilityTimeout.
        /// </summary>
        private static string CreateQueue(string name, string timeout = "") =>
            $"<AMSQS ACTIVITY='create_queue' SESSION='s' QUEUENAME='{name}' TIMEOUT='{timeout}' RESULTVARIABLE='url'/>";

        /// <summary>
        /// SQSATTRIBUTESOPTIONS takes a comma-separated list of names, and the result is one string
        /// of name=value pairs.
        /// </summary>
        private static string Attributes(string names) =>
            $"<AMSQS ACTIVITY='get_queue_attributes' SESSION='s' QUEUEURL='%url%' SQSATTRIBUTESOPTIONS='{names}' RESULTVARIABLE='attributes'/>";

        private static string SendAndReceive(string queue, string body) => CreateQueue(queue)
            + $"<AMSQS ACTIVITY='send_message' SESSION='s' QUEUEURL='%url%' MESSAGEDATA='{body}'/>"
            + "<AMSQS ACTIVITY='receive_message' SESSION='s' QUEUEURL='%url%' DATASET='messages' TIMEOUT='60' MESSAGEATTRIBUTES='SenderId'/>";

        [Fact]
        public void CreateSessionIsUsedByLaterSteps()
        {
            var result = Run("<AMSQS ACTIVITY='list_queues' SESSION='s' DATASET='queues'/>");
            // Only the exit code is checked: 0 means the list ran under session 's'.
            Assert.Equal(0, result.ExitCode);
        }

        [Fact]
        public void EndSessionForgetsTheConnection()
        {
            var result = Run("<AMSQS ACTIVITY='end_session' SESSION='s'/><AMSQS ACTIVITY='list_queues' SESSION='s' DATASET='queues'/>");
            Assert.Equal(1, result.ExitCode);
            Assert.Contains("no session named 's'", result.Output);
        }

        [Fact]
        public void CreateQueueExpandsItsNameAndStoresTheUrl()
        {
            var result = Run("<AMVARIABLE NAME='name' VALUE='created-queue'/>" + CreateQueue("%name%")).Succeeded();
            // %name% expands before the queue is created, so the stored URL ends in the expanded
            // name.
            Assert.EndsWith("/created-queue", result.Runner.Variables["url"]);
        }

        [Fact]
        public void ListQueuesKeepsThePrefix()
        {
            // PREFIX 'listed' matches listed-one only; 'unmatched' matches no queue but still
            // creates an empty 'none' dataset.
            var result = Run(CreateQueue("listed-one") + CreateQueue("other-queue")
                + "<AMSQS ACTIVITY='list_queues' SESSION='s' PREFIX='listed' DATASET='queues'/>"
                + "<AMSQS ACTIVITY='list_queues' SESSION='s' PREFIX='unmatched' DATASET='none'/>").Succeeded();
            Assert.Equal(new[] { "QueueURL" }, result.Runner.Datasets["queues"].Columns);
            Assert.EndsWith("/listed-one", (string)result.Runner.Datasets["queues"].Rows.Single()[0]);
            Assert.Empty(result.Runner.Datasets["none"].Rows);
        }

        [Fact]
        public void SendMessageReportsItsId()
        {
            var result = Run(CreateQueue("send-queue") + "<AMSQS ACTIVITY='send_message' SESSION='s' QUEUEURL='%url%' MESSAGEDATA='hello' DATASET='sent'/>").Succeeded();
            // The sent dataset has one row: the body, then a fixed 32-digit hex string for this
            // body, then a non-empty third value.
            object[] row = result.Runner.Datasets["sent"].Rows.Single();
            Assert.Equal("hello", row[0]);
            Assert.Equal("5d41402abc4b2a76b9719d911017c592", row[1]);
            Assert.False(string.IsNullOrEmpty((string)row[2]));
        }

        [Fact]
        public void ReceiveMessageGivesBodyAndReceipt()
        {
            var result = Run(SendAndReceive("receive-queue", "pong")).Succeeded();
            object[] row = result.Runner.Datasets["messages"].Rows.Single();
            Assert.Equal("pong", row[1]);
            // Asking for SenderId puts 'SenderId=...' in column 0, ahead of the body in column 1;
            // column 4 must not be empty.
            Assert.StartsWith("SenderId=", (string)row[0]);
            Assert.False(string.IsNullOrEmpty((string)row[4]));
        }

        [Fact]
        public void DeleteMessageRemovesIt()
        {
            // The received message is in flight; deleting it by its receipt handle brings the
            // not-visible count to 0.
            var result = Run(SendAndReceive("delete-message-queue", "gone")
                + "<AMSQS ACTIVITY='delete_message' SESSION='s' QUEUEURL='%url%' HANDLE='%messages.ReceiptHandle%'/>"
                + Attributes("ApproximateNumberOfMessagesNotVisible")).Succeeded();
            Assert.Equal("ApproximateNumberOfMessagesNotVisible=0", result.Runner.Variables["attributes"]);
        }

        [Fact]
        public void ChangeMessageVisibilityShowsTheMessageAgain()
        {
            // TIMEOUT 0 makes the received message visible again at once, so the second receive,
            // with no timeout of its own, gets it back despite the first receive's 60.
            var result = Run(SendAndReceive("visibility-queue", "again")
                + "<AMSQS ACTIVITY='change_message_visibility' SESSION='s' QUEUEURL='%url%' HANDLE='%messages.ReceiptHandle%' TIMEOUT='0'/>"
                + "<AMSQS ACTIVITY='receive_message' SESSION='s' QUEUEURL='%url%' DATASET='again'/>").Succeeded();
            Assert.Equal("again", result.Runner.Datasets["again"].Rows.Single()[1]);
        }

        [Fact]
        public void GetQueueAttributesJoinsTheChosenOnes()
        {
            // Contains is used for each pair, so the order in which the two attributes are joined
            // does not matter.
            var result = Run(CreateQueue("attributes-queue", "45") + Attributes("VisibilityTimeout, DelaySeconds")).Succeeded();
            string attributes = result.Runner.Variables["attributes"];
            Assert.Contains("VisibilityTimeout=45", attributes);
            Assert.Contains("DelaySeconds=0", attributes);
        }

        [Fact]
        public void SetQueueAttributesExpandsNamesAndValues()
        {
            // The attribute value %delay% is expanded to 7 before set_queue_attributes applies it.
            var result = Run("<AMVARIABLE NAME='delay' VALUE='7'/>" + CreateQueue("set-queue")
                + "<AMSQS ACTIVITY='set_queue_attributes' SESSION='s' QUEUEURL='%url%'><ATTRIBUTE NAME='DelaySeconds' VALUE='%delay%'/></AMSQS>"
                + Attributes("DelaySeconds")).Succeeded();
            Assert.Equal("DelaySeconds=7", result.Runner.Variables["attributes"]);
        }

        /// <summary>
        /// Shared by both permission tests, which look for LABEL 'share' in the queue policy.
        /// </summary>
        private const string AddPermission = "<AMSQS ACTIVITY='add_permission' SESSION='s' QUEUEURL='%url%' LABEL='share' ACTIONNAME='SendMessage' ACCOUNTID='123456789012'/>";

        [Fact]
        public void AddPermissionPutsTheLabelInThePolicy()
        {
            var added = Run(CreateQueue("permission-queue") + AddPermission + Attributes("Policy")).Succeeded();
            Assert.Contains("share", added.Runner.Variables["attributes"]);
        }

        [Fact]
        public void RemovePermissionTakesTheLabelOut()
        {
            var removed = Run(CreateQueue("unshared-queue") + AddPermission + "<AMSQS ACTIVITY='remove_permission' SESSION='s' QUEUEURL='%url%' LABEL='share'/>"
                + Attributes("Policy")).Succeeded();
            // After removal the attributes variable may be absent, so TryGetValue falls back to an
            // empty string.
            Assert.DoesNotContain("share", removed.Runner.Variables.TryGetValue("attributes", out string policy) ? policy : "");
        }

        [Fact]
        public void DeleteQueueThenUsingItNamesTheQueue()
        {
            // The delete succeeds, and then reading attributes of the deleted queue fails.
            var result = Run(CreateQueue("deleted-queue") + "<AMSQS ACTIVITY='delete_queue' SESSION='s' QUEUEURL='%url%'/>" + Attributes("All"));
            Assert.Equal(1, result.ExitCode);
            Assert.Contains("[SQSNonExistentQueue]", result.Output);
            // The last non-empty output line must contain the queue URL stored earlier in the run.
            Assert.Contains(result.Runner.Variables["url"], result.Output.Split('\n').Last(l => l.Length > 0));
        }

        [Fact]
        public void AnInvalidReceiptGivesItsOwnMessage()
        {
            // A made-up handle fails with SQSInvalidReceiptHandle, and the message echoes the
            // handle.
            var result = Run(CreateQueue("receipt-queue") + "<AMSQS ACTIVITY='delete_message' SESSION='s' QUEUEURL='%url%' HANDLE='no-such-receipt'/>");
            Assert.Equal(1, result.ExitCode);
            Assert.Contains("[SQSInvalidReceiptHandle]", result.Output);
            Assert.Contains("no-such-receipt", result.Output);
        }
    }
}

/*
 * Builds SES Query API requests as flat name/value parameter dictionaries, sends each through the
 * client that ConnectToAmazon creates, and reads results out of the XML reply by element name.
 * ConnectToAmazon has to run first, because every other method uses the client field it sets.
 * Lists and statistics come back as DataSet tables with one row per matching reply element. Single
 * values, such as a message id or a verification token, are taken from the first matching element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Amazon.SimpleEmail;
using BelveNex.Plugins.Amazon.Binders.SES;
using BelveNex.Plugins.Amazon.Constructs.SES;
using BelveNex.Plugins.Types;

namespace BelveNex.Plugins.Amazon.Client
{
    /// <summary>
    /// Runs the SES steps' calls through the Query API. Service errors pass through as
    /// AmazonSimpleEmailServiceException.
    /// </summary>
    public class SESClient
    {
        /// <summary>
        /// Null until ConnectToAmazon assigns it, so calling any other method first fails on the
        /// null reference.
        /// </summary>
        private AmazonSimpleEmailServiceClient client;

        public void ConnectToAmazon(SESConfigConstruct config)
        {
            client = new AmazonSimpleEmailServiceClient(config.AccessKeyID, config.SecretAccessKeyID,
                AmazonConnection.ConfigureQuery(new AmazonSimpleEmailServiceConfig(), config));
        }

        /// <summary>
        /// Starts verification; returns the domain's verification token, or "" for an e-mail address.
        /// </summary>
        public string VerifyIdentity(string identity, IdentityType identityType)
        {
            if (identityType == IdentityType.Domain)
            {
                // Takes the first VerificationToken element anywhere in the reply; the throw after
                // the loop runs only when the reply has none.
                foreach (XElement token in client.Invoke("VerifyDomainIdentity", new Dictionary<string, string> { { "Domain", identity } })
                    .Descendants("VerificationToken"))
                {
                    return (string)token;
                }
                throw new InvalidOperationException("Sequence contains no elements");
            }
            // Any type other than Domain is sent as an e-mail address, and the reply is not read.
            client.Invoke("VerifyEmailIdentity", new Dictionary<string, string> { { "EmailAddress", identity } });
            return string.Empty;
        }

        public DataSet ListIdentities()
        {
            var data = new DataSet("Identity");
            // Each member element's text becomes one single-column row, in reply order.
            foreach (XElement member in client.Invoke("ListIdentities", null).Descendants("member"))
                data.Rows.Add(data.CreateRow(member.Value));
            return data;
        }

        /// <summary>
        /// Sends a text e-mail; returns the message id.
        /// </summary>
        public string SendEmail(SendEmailBinder binder)
        {
            var parameters = new Dictionary<string, string>
            {
                { "Source", binder.RFrom },
                { "Message.Subject.Data", binder.Subject != null ? binder.Subject : string.Empty },
                { "Message.Body.Text.Data", binder.Body != null ? binder.Body : string.Empty }
            };
            int n = 0;
            string addresses = binder.RTo;
            if (addresses == null)
            {
                addresses = string.Empty;
            }
            foreach (string address in addresses.Split(','))
            {
                string to = address.Trim();
                if (to.Length > 0)
                {
                    parameters["Destination.ToAddresses.member." + ++n] = to;
                }
            }
            foreach (XElement messageId in client.Invoke("SendEmail", parameters).Descendants("MessageId"))
            {
                return (string)messageId;
            }
            throw new InvalidOperationException("Sequence contains no elements");
        }

        public void DeleteIdentity(string identity)
        {
            client.Invoke("DeleteIdentity", new Dictionary<string, string> { { "Identity", identity } });
        }

        public DataSet GetSendQuota()
        {
            // One row per GetSendQuotaResult element, with its three children as the columns.
            return CreateTable(client.Invoke("GetSendQuota", null).Descendants("GetSendQuotaResult"), "Max24HourSend", "MaxSendRate", "SentLast24Hours");
        }

        public DataSet GetSendStatistics()
        {
            // Each member element of the reply becomes one data-point row.
            return CreateTable(client.Invoke("GetSendStatistics", null).Descendants("member"), "Timestamp", "DeliveryAttempts", "Bounces", "Complaints", "Rejects");
        }

        /// <summary>
        /// One row per element, one column per named child.
        /// </summary>
        private static DataSet CreateTable(IEnumerable<XElement> rows, params string[] columns)
        {
            var data = new DataSet(columns);
            foreach (XElement row in rows)
            {
                object[] values = new object[columns.Length];
                for (int i = 0; i < columns.Length; i++)
                {
                    // A missing child casts to null, so absent fields become null cells instead of
                    // errors; the values keep the order of the columns.
                    values[i] = (string)row.Element(columns[i]);
                }
                data.Rows.Add(data.CreateRow(values));
            }
            return data;
        }
    }
}

namespace BelveNex.Plugins.Amazon.Binders.SES
{
    /// <summary>
    /// What a verify-identity step verifies.
    /// </summary>
    public enum IdentityType
    {
        Email,
        Domain
    }

    /// <summary>
    /// A step on one identity: an e-mail address or a domain.
    /// </summary>
    public class IdentityBinder : SessionBinder
    {
        public string Identity { get; set; }
        public string RIdentity { get { return Expand(Identity); } }
    }

    public class VerifyIdentityBinder : IdentityBinder
    {
        public IdentityType IdentityType { get; set; }
        public string ResultVariable { get; set; }
    }

    public class DeleteIdentityBinder : IdentityBinder { }

    public class ListIdentitiesBinder : SessionBinder
    {
        public string ResultDataset { get; set; }
        public string RResultDataset { get { return Expand(ResultDataset); } }
    }

    public class SendEmailStatisticsBinder : SessionBinder
    {
        public string ResultDataset { get; set; }
        public string RResultDataset { get { return Expand(ResultDataset); } }
        public string StatisticsDataset { get; set; }
    }

    /// <summary>
    /// A plain-text e-mail; To takes addresses separated by commas.
    /// </summary>
    public class SendEmailBinder : SessionBinder
    {
        public string From { get; set; }
        public string RFrom { get { return Expand(From); } }
        public string To { get; set; }
        public string RTo { get { return Expand(To); } }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string ResultVariable { get; set; }
    }
}

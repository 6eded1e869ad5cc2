namespace Lantedor.Synergis.Common.Config.Enumerations
{
    /// <summary>
    /// How the mail server connection is secured (the <c>SslOption</c> attribute of <c>MailServer</c>,
    /// stored by name).
    /// </summary>
    public enum SmtpSslOption
    {
        /// <summary>No TLS.</summary>
        None,

        /// <summary>TLS negotiated automatically with the server.</summary>
        Auto,
    }
}

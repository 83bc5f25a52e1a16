namespace InsiteCssService.Helper
{
    /// <summary>
    /// The failures already logged for a CSS request file
    /// </summary>
    public class CSSPackageFailureStatus
    {
        public bool ResponseStatusNotOk { get; set; }
        public bool ResponseStatusNull { get; set; }
        public bool ErrorSendingData { get; set; }
        public bool ErrorRetrievingAuthToken { get; set; }
        public bool NoInternetConnection { get; set; }
    }
}

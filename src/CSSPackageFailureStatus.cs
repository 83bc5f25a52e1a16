namespace InsiteCssService.Helper
{
    /// <summary>
    /// The failures already logged for a CSS request file
    /// </summary>
    public class CSSPackageFailureStatus
    {
        public bool ResonceStatusNotOk { get; set; }
        public bool ResponceStatusNull { get; set; }
        public bool ErrorSendingData { get; set; }
        public bool ErrorRetrievingAuthToken { get; set; }
        public bool NoInternetConnection { get; set; }
    }
}

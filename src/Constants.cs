/*
 * Settings shared by the helper classes: retry limits, delays and poll intervals in milliseconds,
 * registry key paths and value names, the service and feature names, and the file pattern that
 * selects persisted request files.
 */
namespace InsiteCssService.Helper
{
    /// <summary>
    /// Constant values needed to init the CSS Helper functions
    /// </summary>
    internal static class Constants
    {
        public const int RetryCount = 3;
        /// <summary>
        /// 30000 ms, so 30 seconds pass between send attempts.
        /// </summary>
        public const int CSSRequestDelayTime = 30000;
        public const string CSSAddinRegPath = "SOFTWARE\\Torlalor\\Valnero\\INSITE\\6.0\\System\\Kernel\\AIF\\AddIns\\{EFF720F3-34CE-4524-8CDE-D5A6D816D0A6}";
        public const string INSITEPathRegKey = "Directory";
        public const string CssServiceName = "InsiteGuidanzService";
        public const int CssServicePollInterval = 60000;
        public const string PersistedFileFilter = "*.dat";
        public const string INSITE_EXE_PATH_KEY = @"SOFTWARE\Torlalor\Valnero\INSITE\6.0\System\Kernel\CS\Paths";
        public const string INSITE_EXE_PATH_VALUE = "DLLResources";
        public const string FeatureName = "Guidanz Service";
        public const string Action = "GuidanzServiceActivity";
        public const int MaxRetryLimit = 3;
    }
}

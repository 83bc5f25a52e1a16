using System.IO;
using System.Threading.Tasks;

namespace InsiteCssService.Helper
{
    /// <summary>
    /// Sends the persisted Guidanz requests to the CSS server
    /// </summary>
    internal static class CssRequestManager
    {
        private static PersistedRequestHandler persistedRequestHandler = new PersistedRequestHandler();
        private static CssRequestHandler cssRequestHandler = new CssRequestHandler();

        /// <summary>
        /// Gets or sets the full path of the CSS request file being sent.
        /// </summary>
        public static string CSSFileName { get; set; }

        /// <summary>
        /// Sends each persisted request file and deletes it once the server accepted it.
        /// </summary>
        public static async Task SendPersistedRequests()
        {
            foreach (string fileName in persistedRequestHandler.GetGuidanzRequestFileList())
            {
                CSSFileName = fileName;
                string jsonData = persistedRequestHandler.GetCSSRequestFromFile(fileName);
                if (jsonData == "")
                {
                    continue;
                }
                if (await cssRequestHandler.SendDataToCSSServer(Path.GetFileNameWithoutExtension(fileName), jsonData))
                {
                    persistedRequestHandler.DeleteCSSRequestFile(fileName);
                }
            }
        }
    }
}

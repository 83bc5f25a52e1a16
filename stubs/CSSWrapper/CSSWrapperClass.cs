// Stand-in for the CSSWrapper component: posts a job order to the Guidanz server whose address
// (ending in "/") is in the environment variable GUIDANZ_SERVER_URL.
using System;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace CSSWrapper
{
    public class CSSWrapperClass
    {
        private CSSResponseData serverResponse;

        /// <summary>
        /// Sends the job order; returns 0 on an answer, 1 without the server's address,
        /// 2 without an authentication token, 3 when the job order gets no answer.
        /// </summary>
        public int SendDataToCSSServer(string cssJobOrderId, string jsonData)
        {
            serverResponse = null;
            string serverUrl = Environment.GetEnvironmentVariable("GUIDANZ_SERVER_URL");
            if (string.IsNullOrEmpty(serverUrl))
            {
                return 1;
            }
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                string token;
                try
                {
                    token = client.UploadString(serverUrl + "token", "");
                }
                catch (WebException)
                {
                    return 2;
                }
                client.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                string answer;
                try
                {
                    answer = client.UploadString(serverUrl + "joborders/" + Uri.EscapeDataString(cssJobOrderId), jsonData);
                }
                catch (WebException)
                {
                    return 3;
                }
                try
                {
                    serverResponse = JsonConvert.DeserializeObject<CSSResponseData>(answer);
                }
                catch (JsonException)
                {
                }
            }
            return 0;
        }

        public CSSResponseData GetServerResponse()
        {
            return serverResponse;
        }
    }

    public class CSSResponseData
    {
        public string Status { get; set; }
        public string Error_Code { get; set; }
        public string Error_Description { get; set; }
    }
}

// Stand-in for the Guidanz (CSS) server: hands out tokens and stores each job order that is a JSON object
// as {id}.json in its folder. Usage: GuidanzServer.exe http://127.0.0.1:PORT/ [folder, default joborders]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GuidanzServer
{
    public class Server
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly HashSet<string> tokens = new HashSet<string>();
        private readonly string folder;

        public Server(string prefix, string folder)
        {
            this.folder = Directory.CreateDirectory(folder).FullName;
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    Answer(listener.GetContext());
                }
            }
            catch (Exception) when (!listener.IsListening)
            {
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            string answer = "";
            int status = 404;
            if (request.HttpMethod == "POST" && path == "/token")
            {
                answer = Guid.NewGuid().ToString("N");
                tokens.Add(answer);
                status = 200;
            }
            else if (request.HttpMethod == "POST" && path.StartsWith("/joborders/"))
            {
                string authorization = request.Headers["Authorization"] ?? "";
                status = authorization.StartsWith("Bearer ") && tokens.Contains(authorization.Substring(7)) ? 200 : 401;
                if (status == 200)
                {
                    answer = JsonConvert.SerializeObject(StoreJobOrder(Uri.UnescapeDataString(path.Substring(11)), body));
                }
            }
            byte[] content = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(content, 0, content.Length);
            context.Response.Close();
        }

        private object StoreJobOrder(string id, string json)
        {
            try
            {
                if (!(JToken.Parse(json) is JObject))
                {
                    return new { Status = "ERROR", Error_Code = "NotAnObject", Error_Description = "The job order is not a JSON object" };
                }
            }
            catch (JsonReaderException e)
            {
                return new { Status = "ERROR", Error_Code = "InvalidJson", Error_Description = "The job order is not JSON: " + e.Message };
            }
            string file = Path.Combine(folder, id + ".json");
            File.WriteAllText(file, json);
            Console.WriteLine("Job order " + id + " stored in " + file);
            return new { Status = "OK" };
        }

        public static void Main(string[] args)
        {
            new Server(args[0], args.Length > 1 ? args[1] : "joborders");
            Console.WriteLine("Guidanz server stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

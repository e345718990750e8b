// Stand-in for the launcher's download server and sign-in page, not the real services.
// Serves the files of the folder named on the command line (ver.ini, the game archive) and,
// at /login, a plain sign-in form that sends the player on with the values the launcher reads.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace Server
{
    public static class Program
    {
        private const string Prefix = "http://localhost:8080/";

        public static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args[0]);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(Prefix);
            listener.Start();
            Console.WriteLine("Serving " + folder + " at " + Prefix + ", sign-in page " + Prefix + "login");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Task.Run(() => Handle(context, folder));
            }
        }

        private static void Handle(HttpListenerContext context, string folder)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            string path = request.Url.AbsolutePath;
            if (path == "/login")
            {
                if (request.HttpMethod != "POST")
                {
                    WritePage(response, Form(""));
                    return;
                }
                string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                string account = HttpUtility.ParseQueryString(body)["account"];
                if (string.IsNullOrEmpty(account))
                {
                    WritePage(response, Form("<p>The account is needed.</p>"));
                    return;
                }
                response.Redirect(Prefix + "start?platform=31&uid=" + Uri.EscapeDataString(account)
                    + "&token_8090=" + RandomHex() + "&skey=" + RandomHex());
                response.Close();
                return;
            }
            if (path == "/start")
            {
                WritePage(response, "<p>Signed in: the game is starting.</p>");
                return;
            }
            string file = Path.Combine(folder, Path.GetFileName(path));
            if (!File.Exists(file))
            {
                response.StatusCode = 404;
                response.Close();
                return;
            }
            using (FileStream stream = File.OpenRead(file))
            {
                response.ContentLength64 = stream.Length;
                stream.CopyTo(response.OutputStream);
            }
            response.Close();
        }

        private static string Form(string message)
        {
            return message + "<form method=\"post\" action=\"/login\">Account: <input name=\"account\">"
                + " <input type=\"submit\" value=\"Sign in\"></form>";
        }

        private static string RandomHex()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        }

        private static void WritePage(HttpListenerResponse response, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes("<html><head><meta charset=\"utf-8\"></head><body>" + body + "</body></html>");
            response.ContentType = "text/html; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}

// Stand-in for the registration site: a small HTTP server on 127.0.0.1 that takes the registration
// RegistrationForm sends as a query string. Without an e-mail address it answers a page saying so;
// otherwise it records the registration, one line in a file, and answers a CONGRATULATIONS page with
// a link to "#" to finish.
// Usage: RegistrationSite [port] [file]   (defaults: 8071, registrations.txt)
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace RegistrationSite
{
    class Program
    {
        static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : "8071";
            string file = args.Length > 1 ? args[1] : "registrations.txt";
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("registration site stand-in on http://127.0.0.1:" + port + "/register, recording to " + file);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                var query = context.Request.QueryString;
                string body;
                if (string.IsNullOrEmpty(query["Email"]))
                {
                    body = "<h1>Registration not complete</h1><p>The e-mail address is missing.</p>";
                }
                else
                {
                    File.AppendAllText(file, string.Join("\t", query.AllKeys.Select(key => key + "=" + query[key])) + Environment.NewLine);
                    body = "<h1>CONGRATULATIONS</h1><p>" + WebUtility.HtmlEncode(query["FirstName"] + " " + query["LastName"] + " of " + query["Company"]
                        + " has registered " + query["Product"] + " " + query["Version"]) + ".</p><p><a href=\"#\">Finish</a></p>";
                }
                byte[] page = Encoding.UTF8.GetBytes("<html><head><title>Registration</title></head><body>" + body + "</body></html>");
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.OutputStream.Write(page, 0, page.Length);
                context.Response.Close();
            }
        }
    }
}

// Stand-in for the mail API: an HTTP server on 127.0.0.1 (port as its argument) that appends each POSTed
// message as one JSON line to the outbox file named by MAIL_OUTBOX (else mail-outbox.jsonl) and answers 200.
using System;
using System.IO;
using System.Net;
using System.Text.Json;

namespace MailApi
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string outbox = Environment.GetEnvironmentVariable("MAIL_OUTBOX") ?? "mail-outbox.jsonl";
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
            listener.Start();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                context.Response.StatusCode = 405;
                if (context.Request.HttpMethod == "POST")
                {
                    try
                    {
                        using (var reader = new StreamReader(context.Request.InputStream))
                        using (JsonDocument message = JsonDocument.Parse(reader.ReadToEnd()))
                        {
                            File.AppendAllText(outbox, JsonSerializer.Serialize(message.RootElement) + "\n");
                        }
                        context.Response.StatusCode = 200;
                    }
                    catch (JsonException)
                    {
                        context.Response.StatusCode = 400;
                    }
                }
                context.Response.Close();
            }
        }
    }
}

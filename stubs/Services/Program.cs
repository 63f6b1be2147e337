// Stand-in for the category web service and the e-Boks proxy (not the real servers): answers
// POST /securemail/check_v4.php and GET /V1.svc/... on http://127.0.0.1:PORT/ from a data file,
// printing one line per request. Usage: mono Services.exe PORT [datafile]
// Mono's HttpListener refuses (411) a POST that has no Content-Length header, so a client must
// send "Content-Length: 0" (curl -d '').
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace Services
{
    class Reply
    {
        public int Code;
        public string Description;
        public string Body;
    }

    static class Program
    {
        static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || args.Length > 2 || !int.TryParse(args[0], out port) || port < 1 || port > 65535)
            {
                Console.Error.WriteLine("Usage: mono Services.exe PORT [datafile]");
                return 2;
            }
            string dataPath = args.Length == 2 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "services.data");

            HttpListener listener = new HttpListener();
            try
            {
                ServiceData data = ServiceData.Load(dataPath);
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                Console.WriteLine("Stand-in services on http://127.0.0.1:" + port + "/ using " + Path.GetFullPath(dataPath));
                while (true)
                {
                    Handle(listener.GetContext(), data);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Services: " + ex.Message);
                return 1;
            }
        }

        static void Handle(HttpListenerContext context, ServiceData data)
        {
            string rawUrl = context.Request.RawUrl;
            Reply reply;
            try
            {
                int q = rawUrl.IndexOf('?');
                string path = q < 0 ? rawUrl : rawUrl.Substring(0, q);
                Dictionary<string, string> query = ParseQuery(q < 0 ? "" : rawUrl.Substring(q + 1));

                if (path.Equals("/securemail/check_v4.php", StringComparison.OrdinalIgnoreCase))
                {
                    reply = CheckV4(context.Request.HttpMethod, query, data);
                }
                else if (path.StartsWith("/V1.svc/", StringComparison.OrdinalIgnoreCase))
                {
                    reply = Eboks(context.Request, path, query, data);
                }
                else
                {
                    reply = Http(404, "Not Found", "<error>unknown path</error>");
                }
            }
            catch (Exception ex)
            {
                reply = Http(500, "Internal Server Error", "<error>" + SecurityElement.Escape(ex.Message) + "</error>");
            }

            string note = "";
            try
            {
                byte[] body = new UTF8Encoding(false).GetBytes(reply.Body);
                HttpListenerResponse response = context.Response;
                response.StatusCode = reply.Code;
                response.StatusDescription = reply.Description;
                response.ContentType = "text/xml; charset=utf-8";
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
                response.OutputStream.Close();
            }
            catch (Exception ex)
            {
                // Mono's listener itself answers 411 to a POST without Content-Length, and the
                // response is closed by then.
                note = " (not sent: " + ex.Message.Split('\n')[0].Trim() + ")";
            }
            // The hash is not printed.
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + context.Request.HttpMethod + " " +
                              Regex.Replace(rawUrl, "(?i)(hash=)[^&]*", "$1***") + " -> " + reply.Code + " " + reply.Body + note);
        }

        // securemail/check_v4.php?mail=...&sender=...&hash=...[&requestkey=safeportal]
        static Reply CheckV4(string method, Dictionary<string, string> query, ServiceData data)
        {
            string mail, hash, requestKey;
            if (method != "POST")
            {
                return Http(405, "Method Not Allowed", "<error>POST only</error>");
            }
            if (!query.TryGetValue("hash", out hash) || hash.Length == 0)
            {
                return Http(400, "Missing hash", "<error>missing hash</error>");
            }
            if (!query.TryGetValue("mail", out mail) || mail.Length == 0)
            {
                return Http(400, "Missing mail", "<error>missing mail</error>");
            }
            if (query.TryGetValue("requestkey", out requestKey))
            {
                if (!requestKey.Equals("safeportal", StringComparison.OrdinalIgnoreCase))
                {
                    return Http(400, "Unknown requestkey", "<error>unknown requestkey</error>");
                }
                string sender;
                query.TryGetValue("sender", out sender);
                return Status(data.SafePortalAllowed(sender ?? "") ? 1 : 0);
            }
            return Status(data.Category(mail));
        }

        // /V1.svc/afsendersystem/{system}/tilmeldinger/{material}?{cvr|cpr}={number}
        // /V1.svc/register/{register}/slutbruger/{number}
        static Reply Eboks(HttpListenerRequest request, string path, Dictionary<string, string> query, ServiceData data)
        {
            if (string.IsNullOrEmpty(request.Headers["X-Fenriria-Token"]))
            {
                return Xml("<ProxyError><Server>127.0.0.1 (stand-in proxy)</Server>" +
                           "<Message>Request without X-Fenriria-Token header refused</Message></ProxyError>");
            }
            string[] s = path.Trim('/').Split('/');
            if (request.HttpMethod != "GET" || s.Length != 5)
            {
                return Http(404, "Not Found", "<error>unknown path</error>");
            }
            string first = s[1].ToLowerInvariant(), second = s[3].ToLowerInvariant();

            if (first == "afsendersystem" && second == "tilmeldinger")
            {
                string system = s[2], material = s[4];
                string kind = query.ContainsKey("cvr") ? "cvr" : query.ContainsKey("cpr") ? "cpr" : null;
                if (!data.HasSenderSystem(system))
                {
                    return Fejl(3, "Afsendersystem " + system + " har ingen adgang", "afsendersystem");
                }
                if (kind == null)
                {
                    return Fejl(4, "Der mangler cvr eller cpr i forespørgslen", "modtager");
                }
                if (!data.HasMaterial(system, material))
                {
                    return Fejl(2, "Materiale " + material + " findes ikke for afsendersystem " + system, "materiale");
                }
                Recipient r = data.FindRecipient(kind, query[kind].Replace("-", ""));
                if (r == null)
                {
                    return Fejl(1, "Ukendt " + kind.ToUpperInvariant() + "-nummer", kind);
                }
                return Xml("<Tilmelding><Tilmeldt>" + (r.Materials.Contains(material) ? "true" : "false") + "</Tilmeldt></Tilmelding>");
            }
            if (first == "register" && second == "slutbruger")
            {
                if (!data.HasRegister(s[2]))
                {
                    return Fejl(3, "Register " + s[2] + " har ingen adgang", "register");
                }
                Recipient r = data.FindRecipient(Uri.UnescapeDataString(s[4]).Replace("-", ""));
                if (r == null)
                {
                    return Fejl(1, "Ukendt slutbruger", "slutbruger");
                }
                return Xml("<Slutbruger><Navn>" + SecurityElement.Escape(r.Name) + "</Navn></Slutbruger>");
            }
            return Http(404, "Not Found", "<error>unknown path</error>");
        }

        static Reply Http(int code, string description, string body)
        {
            return new Reply { Code = code, Description = description, Body = body };
        }

        static Reply Status(int status)
        {
            return Xml("<status>" + status + "</status>");
        }

        // e-Boks errors are sent with HTTP 200: the add-in reads an XML body only on 200.
        static Reply Fejl(int code, string text, string indicator)
        {
            return Xml("<Fejl><FejlKode>" + code + "</FejlKode><FejlTekst>" + SecurityElement.Escape(text) +
                       "</FejlTekst><FejlIndikator>" + SecurityElement.Escape(indicator) + "</FejlIndikator></Fejl>");
        }

        static Reply Xml(string body)
        {
            return Http(200, "OK", body);
        }

        // Values are percent-decoded; a '+' is kept as it is (not read as a space), since the add-in
        // escapes a '+' of its own.
        static Dictionary<string, string> ParseQuery(string queryText)
        {
            Dictionary<string, string> query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in queryText.Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                query[Uri.UnescapeDataString(key)] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            return query;
        }
    }
}

// Stand-in for the device API server, which can't be had here. It answers the two calls Program
// makes: POST login, which gives out a session in the header bs-session-id, and POST
// devices/sync, which takes the rows' ids under that session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web.Script.Serialization;

namespace Synchronization
{
    public class DeviceApi
    {
        private HttpListener Listener = new HttpListener();
        private string BasePath = "";
        private string Login = "";
        private string Password = "";
        // Each session given out at login, with the ids synced under it.
        public Dictionary<string, List<string>> Sessions = new Dictionary<string, List<string>>();

        /// <summary>
        /// Arguments: the prefix (such as http://127.0.0.1:8080/api/), the login and the password.
        /// Runs until stopped.
        /// </summary>
        static void Main(string[] args)
        {
            new DeviceApi(args[0], args[1], args[2]).Start();
            Console.WriteLine("Listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public DeviceApi(string prefix, string login, string password)
        {
            Listener.Prefixes.Add(prefix);
            BasePath = new Uri(prefix).AbsolutePath;
            Login = login;
            Password = password;
        }

        public void Start()
        {
            Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            Listener.Close();
        }

        private void Serve()
        {
            while (Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = Listener.GetContext();
                }
                catch (Exception)
                {
                    // Stop closes the listener while it waits.
                    return;
                }
                context.Response.StatusCode = Answer(context.Request, context.Response);
                context.Response.Close();
            }
        }

        private int Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            bool login = path == BasePath + "login";
            if (request.HttpMethod != "POST" || (!login && path != BasePath + "devices/sync"))
            {
                return 404;
            }
            string sessionID = request.Headers["bs-session-id"];
            if (!login && (sessionID == null || !Sessions.ContainsKey(sessionID)))
            {
                return 401;
            }
            bool? loggedIn = null;
            List<string> ids = null;
            try
            {
                Dictionary<string, object> body = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(new StreamReader(request.InputStream).ReadToEnd());
                if (login)
                {
                    Dictionary<string, object> user = (Dictionary<string, object>)body["User"];
                    loggedIn = Login.Equals(user["login_id"]) && Password.Equals(user["password"]);
                }
                else
                {
                    object[] rows = (object[])((Dictionary<string, object>)body["DeviceCollection"])["rows"];
                    ids = rows.Select(row => Convert.ToString(((Dictionary<string, object>)row)["id"])).ToList();
                }
            }
            catch (Exception)
            {
                return 400;
            }
            if (loggedIn == false)
            {
                return 401;
            }
            if (loggedIn == true)
            {
                sessionID = Guid.NewGuid().ToString("N");
                Sessions[sessionID] = new List<string>();
                response.Headers["bs-session-id"] = sessionID;
                return 200;
            }
            foreach (string id in ids)
            {
                Console.WriteLine("Synced device " + id);
                Sessions[sessionID].Add(id);
            }
            return 200;
        }
    }
}

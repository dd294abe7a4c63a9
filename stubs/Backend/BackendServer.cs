// Stand-in for the Dalnolin backend (a server that can't be had here): answers the installer's requests
// on 127.0.0.1, in the installer's own request and response forms, and serves the app package it publishes.
using Newtonsoft.Json;
using ObleBex.Http;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Backend
{
    public class BackendServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _packagePath;
        private readonly int _version;
        private readonly string _group;
        private readonly string _tokenSecret = Guid.NewGuid().ToString();

        /// <param name="port">The port on 127.0.0.1</param>
        /// <param name="packagePath">The app package it publishes</param>
        /// <param name="version">The version of the published package</param>
        /// <param name="group">The group of the published package</param>
        public BackendServer(int port, string packagePath, int version, string group)
        {
            Url = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(Url + "/");
            _packagePath = packagePath;
            _version = version;
            _group = group;
        }

        public string Url { get; }

        public string PackageUrl => Url + "/packages/" + Path.GetFileName(_packagePath);

        /// <summary>The verification tokens given so far</summary>
        public List<string> IssuedTokens { get; } = new List<string>();

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await _listener.GetContextAsync();
                    }
                    catch (Exception) when (!_listener.IsListening)
                    {
                        return;
                    }
                    Answer(context);
                }
            });
        }

        public void Stop()
        {
            _listener.Close();
        }

        private string IssueToken(string guid)
        {
            using (var sha = SHA256.Create())
            {
                string token = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(_tokenSecret + guid))).Replace("-", "");
                lock (IssuedTokens)
                {
                    IssuedTokens.Add(token);
                }
                return token;
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                string path = request.Url.AbsolutePath;
                if (request.HttpMethod == "POST" && path == "/ping")
                {
                    Write(response, 200, "");
                }
                else if (request.HttpMethod == "POST" && path == "/connection/group")
                {
                    var connection = Read<ConnectionGroupRequest>(request);
                    if (connection.deviceReport == null)
                    {
                        Write(response, 400, "A device report is needed");
                        return;
                    }
                    var answer = new ConnectionGroupResponse { url = PackageUrl, version = _version, group = _group };
                    Write(response, 200, JsonConvert.SerializeObject(new HashedResponse<ConnectionGroupResponse> { payload = BodyEncryption.Encrypt(answer) }));
                }
                else if (request.HttpMethod == "POST" && path == "/installer/vertok")
                {
                    var tokenRequest = Read<GetAppVerificationTokenRequest>(request);
                    if (string.IsNullOrEmpty(tokenRequest.guid))
                    {
                        Write(response, 400, "A guid is needed");
                        return;
                    }
                    Write(response, 200, IssueToken(tokenRequest.guid));
                }
                else if (request.HttpMethod == "GET" && path == new Uri(PackageUrl).AbsolutePath)
                {
                    byte[] package = File.ReadAllBytes(_packagePath);
                    response.StatusCode = 200;
                    response.ContentLength64 = package.Length;
                    response.OutputStream.Write(package, 0, package.Length);
                    response.Close();
                }
                else
                {
                    Write(response, 404, "Not found");
                }
            }
            catch (Exception e)
            {
                Write(response, 400, e.Message);
            }
        }

        private static T Read<T>(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                var hashed = JsonConvert.DeserializeObject<HashedRequest>(reader.ReadToEnd());
                return JsonConvert.DeserializeObject<T>(BodyEncryption.Decrypt(hashed.payload));
            }
        }

        private static void Write(HttpListenerResponse response, int status, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            response.StatusCode = status;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}

/*
 * Wraps blocking HTTP calls to one server, over HTTP or HTTPS, by default on port 3216, and adds a
 * JSON login on top of them. Each SendRequest builds a fresh HttpClient for scheme + server + ":"
 * + port + path and waits for the reply synchronously. It records the status code, headers and
 * body in fields that the Result, StatusCode and ResponseHeaders properties expose. Login posts
 * credentials to "/login", parses the reply into OMConnectionLoginMessage and keeps the returned
 * session token. Later SendRequest calls send that token as a "session-token" header and also as a
 * cookie. Request failures do not throw to the caller; they come back as a JSON-like text with
 * success false.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BrareMex.Tools
{
   // http://msdn.microsoft.com/en-us/library/system.net.http.httpclient.aspx
   // http://www.asp.net/web-api/overview/working-with-http/http-cookies-and-anonymous-authentication   

   public class OMConnection
   {
        /// <summary>
        /// Port used when none is given, or when the given port text cannot be converted.
        /// </summary>
        public const UInt16 MESSAGING_SERVER_PORT = 3216;

        protected System.Net.Http.Headers.HttpResponseHeaders m_response_headers;
        /// <summary>
        /// Session token from the last Login whose reply carried one. It starts empty, and while it
        /// is empty the three-argument SendRequest sends no token header and no cookie.
        /// </summary>
        protected string m_access_token = "";
        protected string m_server  = "";
        protected UInt16 m_port    = MESSAGING_SERVER_PORT;
        /// <summary>
        /// Body of the last reply, or the built error text. Login replaces it with an indented
        /// reformatting of the reply.
        /// </summary>
        protected string m_result  = "";
        /// <summary>
        /// Only Login sets this, to the JSON body it sent.
        /// </summary>
        protected string m_request = "";
        /// <summary>
        /// Scheme prefix including "://", joined directly in front of the server name.
        /// </summary>
        protected string m_prot    = "http://";

        /// <summary>
        /// Starts as OK, so StatusCode reads OK before any request. A request that gets no reply
        /// sets ServiceUnavailable instead of a real reply code.
        /// </summary>
        protected System.Net.HttpStatusCode m_status_code = System.Net.HttpStatusCode.OK;
       
        public OMConnection()
        {
            // The server doesn't support TLS 1.0 any more, 
            // because of that TLS 1.2 is enabled.
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;

            /* Initialize URL here, because connection should servce to only 1 server.*/
            m_server = "";

            m_port = MESSAGING_SERVER_PORT; //3216
        }

        /// <summary>
        /// Port text that is not a number or exceeds 65535, for example "70000", makes
        /// Convert.ToUInt16 throw, and the default 3216 is used instead.
        /// </summary>
        public OMConnection(string Server, string Port)
        {
            // The |= adds TLS 1.2 to the process-wide protocol set without removing protocols
            // already enabled. Every constructor repeats it because it is global
            // ServicePointManager state.
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;

            m_server = Server;

            try
            {
                m_port = Convert.ToUInt16(Port);
            }
            catch
            {
                m_port = MESSAGING_SERVER_PORT; // 3216
            }
        }

        public OMConnection(string Server, UInt16 Port)
        {
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;

            m_server = Server;
            m_port = Port;
        }

        /// <summary>
        /// The flag only switches the scheme prefix; the port stays as passed, so callers must give
        /// the HTTPS port themselves.
        /// </summary>
        public OMConnection(string Server, UInt16 Port, bool HTTPS)
        {
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;

            m_server = Server;
            m_port = Port;

            if(HTTPS)
            {
                m_prot = "https://";
            }
        }

       public void Disconnect()
       {
           

       }

       /// <summary>
       /// Accepts a server certificate only when the platform reported no policy errors, so a name
       /// mismatch or an untrusted chain makes the request fail into the catch.
       /// </summary>
       private static bool CertHandler(Object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors error)
       {
           return error == System.Net.Security.SslPolicyErrors.None;
       }

       /// <summary>
       /// Uses the token stored by Login, so a call made before any Login carries no token.
       /// </summary>
       public string SendRequest(string url, string JsonPayload, HttpMethod type)
       {
           return SendRequest(url, JsonPayload, type, m_access_token);
       }
           
       public string SendRequest(string url, string JsonPayload, HttpMethod type, String SessionTokenForHeader)
       {
           String ret = "";

           try
           {
               // The callback is assigned to the process-wide ServicePointManager setting, not to
               // this client alone.
               ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CertHandler);


               // A new handler, client and cookie container are made on every call, so cookies and
               // connections do not carry over between requests beyond what is added below.
               HttpClientHandler handler = new HttpClientHandler();
               HttpClient client = new HttpClient(handler);
               CookieContainer cookieContainer = new CookieContainer();
               handler.CookieContainer = cookieContainer;

               // One-minute timeout; a request that runs longer ends in the catch as an error
               // reply.
               client.Timeout = new TimeSpan(0, 1, 0);

               client.BaseAddress = new Uri(m_prot + m_server + ":" + m_port.ToString() + url);

               client.DefaultRequestHeaders.Accept.Clear();
               client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("text/plain"));

               // The header is sent only for a non-empty token.
               if(!String.IsNullOrEmpty(SessionTokenForHeader))
               {
                   client.DefaultRequestHeaders.Add("session-token", SessionTokenForHeader);
               }

               // The request targets the full BaseAddress, so url already holds the whole path.
               HttpRequestMessage request = new HttpRequestMessage(type, client.BaseAddress);

               // A non-empty payload is sent as a UTF-8 JSON body and also adds JSON to the Accept
               // header. An empty payload sends no body.
               if (String.IsNullOrEmpty(JsonPayload) == false)
               {
                   client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                   request.Content = new StringContent(JsonPayload, Encoding.UTF8, "application/json");
               }

               // The token stored by Login also goes out as the oms.sid cookie, whichever token
               // was passed for the header.
               if(m_access_token != "")
               {
                   cookieContainer.Add(client.BaseAddress, new Cookie("oms.sid", m_access_token));
               }

               // blocking call
               Task<HttpResponseMessage> r = client.SendAsync(request);
               // Wait blocks the calling thread until the reply arrives or the one-minute timeout
               // ends.
               r.Wait();
               // Get the response.
               Task<String> content = r.Result.Content.ReadAsStringAsync();
               content.Wait();

               // SendAsync does not throw on error codes such as 404, so status and headers are
               // recorded for those too. Only a request that gets no reply reaches the catch.
               m_status_code = r.Result.StatusCode;
               m_response_headers = r.Result.Headers;

               ret = content.Result;

               m_result = ret;
           
           }
           catch (System.Exception ex)
           {
               // The error body mimics the server's JSON error shape, so callers can parse it the
               // same way as a real reply.
               m_status_code = System.Net.HttpStatusCode.ServiceUnavailable;

               ret = "";
               ret += "{\r\n";
               ret += "\"success\": false,\r\n";
               ret += "\"message\": \"" + ex.Message + "\"\r\n";
               ret += "}\r\n";

               m_result = ret;

           }

           return ret;
       }

       public string Result { get { return m_result; } }
       public string Request { get { return m_request; } }
       public System.Net.HttpStatusCode StatusCode { get { return m_status_code; } }
       public System.Net.Http.Headers.HttpResponseHeaders ResponseHeaders { get { return m_response_headers; } }

       /// <summary>
       /// Affects later requests only, and the value must include "://".
       /// </summary>
       public string ProtocolType {   get { return m_prot; } set { m_prot = value; }  }

       /// <summary>
       /// On a fresh instance the login request goes out with no token, because none is stored yet.
       /// </summary>
       public OMConnectionLoginMessage Login(string Username, string Password)
       {
           // SessionToken  <- Configurator needs it for requests.

           OMConnectionLoginMessage LoginResponseObject = new OMConnectionLoginMessage();

           try
           {
               // Writes an indented object with username, password and an empty authtype. The
               // writer escapes quotes inside the credentials.
               System.Text.StringBuilder sb = new System.Text.StringBuilder();
               Newtonsoft.Json.JsonTextWriter jsonWriter = new Newtonsoft.Json.JsonTextWriter(new System.IO.StringWriter(sb));

               jsonWriter.Formatting = Newtonsoft.Json.Formatting.Indented;

               jsonWriter.WriteStartObject();

               jsonWriter.WritePropertyName("username");
               jsonWriter.WriteValue(Username);

               jsonWriter.WritePropertyName("password");
               jsonWriter.WriteValue(Password);

               jsonWriter.WritePropertyName("authtype");
               jsonWriter.WriteValue("");

               jsonWriter.WriteEndObject();

               jsonWriter.Flush();

               // Kept so that the Request property shows the last login body.
               m_request = sb.ToString();

               // Goes through the three-argument overload, so any token from an earlier Login is
               // sent as well.
               m_result = SendRequest("/login", m_request, HttpMethod.Post);

               // {"success":false,"message":"not authorized"}

               if(m_result != "")
               {
                   // A non-empty reply without a brace counts as a plain-text failure. Its line
                   // breaks are stripped so the exception message stays on one line.
                   if(m_result.Contains("{") == false)
                   {
                       throw new Exception(m_result.Replace("\n", "").Replace("\r", ""));
                   }
               }

               // Newtonsoft.Json fills the fields whose names match properties in the reply.
               LoginResponseObject = Newtonsoft.Json.JsonConvert.DeserializeObject<BrareMex.Tools.OMConnectionLoginMessage>(m_result);
               // Parsing untyped and serializing again rewrites the reply as indented JSON for
               // display through Result.
               m_result = Newtonsoft.Json.JsonConvert.SerializeObject(Newtonsoft.Json.JsonConvert.DeserializeObject(m_result), Newtonsoft.Json.Formatting.Indented);

               // Set it for all requests.
               if(LoginResponseObject.sessionToken != null)
               {
                    // Only a reply that carries a token replaces the stored one, so a failed login
                    // keeps any earlier token.
                    m_access_token = LoginResponseObject.sessionToken;
               }


           }
           catch(System.Exception ex)
           {
                // Deserialization can yield null, for example for an empty reply. In that case the
                // sessionToken access throws, and a new object is created here.
                if (LoginResponseObject == null)
                {
                    LoginResponseObject = new OMConnectionLoginMessage();
                }

                // success and message are forced, so the caller sees a failure with the exception
                // text whatever the server sent.
                LoginResponseObject.success = false;
                LoginResponseObject.message = ex.Message;


                m_result = "";
                m_result += "{\r\n";
                m_result += "\"success\": false,\r\n";
                m_result += "\"message\": \"" + ex.Message + "\"\r\n";
                m_result += "}\r\n";
           }

           return LoginResponseObject; // success
       }

       private string GetFilename(string PathToFile)
       {
           System.IO.FileInfo fi = new System.IO.FileInfo(PathToFile);

           return fi.Name; // Name
       }


   }

   

    /// <summary>
    /// Newtonsoft.Json fills these fields from matching property names in a reply. Names a reply
    /// lacks keep their default values.
    /// </summary>
    public class OMNestedMessage
    {
        public String MsgType;
        public Int32 Result;
        public String ErrText;
        public String sessionToken;
        public Int32 Port;
        public String Addr;
        public String Component;
        public String ReqType;
    }

    public class OMNestedMessageResponse
    {
        public String MsgType;
        public Int32 Result;
    }

    /// <summary>
    /// Adds the success and message fields of the login reply to the shared fields, which include
    /// the sessionToken that Login reads.
    /// </summary>
    public class OMConnectionLoginMessage : OMNestedMessage
    {
        public Boolean success;
        public String message;
    }

}

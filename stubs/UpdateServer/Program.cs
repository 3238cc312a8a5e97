// Stand-in update server: HttpListener on 127.0.0.1, SOAP 1.1 for MyWebService and the zips of
// the data folder. UpdateServer.exe <port> <data folder>
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Services.Description;
using System.Xml;

namespace UpdateServer
{
    public class Program
    {
        private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        private readonly HttpListener listener = new HttpListener();
        private readonly string dataFolder;

        public Program(int port, string dataFolder)
        {
            this.dataFolder = Path.GetFullPath(dataFolder);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public static void Main(string[] args)
        {
            Program server = new Program(int.Parse(args[0]), args[1]);
            server.Start();
            Console.WriteLine("UpdateServer: http://127.0.0.1:{0}/UpdateService.asmx, data {1}", args[0], server.dataFolder);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (HttpListenerException) { return; }
                    catch (ObjectDisposedException) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string baseAddress = "http://" + context.Request.Url.Authority;
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                byte[] body;
                if (path.StartsWith("/files/"))
                {
                    string file = Path.Combine(dataFolder, "files", path.Substring(7));
                    if (!File.Exists(file))
                    {
                        response.StatusCode = 404;
                        response.Close();
                        return;
                    }
                    body = File.ReadAllBytes(file);
                    response.ContentType = "application/zip";
                }
                else if (context.Request.HttpMethod == "GET")
                {
                    // Any GET outside /files/ is answered with the WSDL, whatever its query
                    // string, whereas an ASP.NET .asmx service gives the WSDL only for ?wsdl and
                    // an HTML help page otherwise.
                    ServiceDescriptionReflector reflector = new ServiceDescriptionReflector();
                    reflector.Reflect(typeof(MyWebService), baseAddress + path);
                    MemoryStream wsdl = new MemoryStream();
                    reflector.ServiceDescriptions[0].Write(wsdl);
                    body = wsdl.ToArray();
                    response.ContentType = "text/xml; charset=utf-8";
                }
                else
                {
                    body = Encoding.UTF8.GetBytes(Invoke(context.Request, baseAddress));
                    response.ContentType = "text/xml; charset=utf-8";
                }
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                try
                {
                    // Any failure gives status 500 with an empty body, whereas an ASP.NET .asmx
                    // service answers a failed SOAP call with status 500 and a soap:Fault
                    // envelope.
                    response.StatusCode = 500;
                    response.Close();
                }
                catch (InvalidOperationException)
                {
                    response.Abort();
                }
            }
        }

        /// <summary>
        /// Calls the method named by the SOAP body's element with its child elements as the
        /// arguments, by name, and wraps the result as document/literal wants it.
        /// </summary>
        private string Invoke(HttpListenerRequest request, string baseAddress)
        {
            XmlDocument envelope = new XmlDocument();
            envelope.Load(request.InputStream);
            XmlNamespaceManager names = new XmlNamespaceManager(envelope.NameTable);
            names.AddNamespace("soap", Soap);
            XmlElement call = (XmlElement)envelope.SelectSingleNode("/soap:Envelope/soap:Body/*", names);
            MethodInfo method = typeof(MyWebService).GetMethod(call.LocalName);
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                XmlElement arg = call[parameters[i].Name, call.NamespaceURI];
                args[i] = arg == null ? null : arg.InnerText;
            }
            MyWebService service = new MyWebService { DataFolder = dataFolder, BaseAddress = baseAddress };
            object result = method.Invoke(service, args);
            string type = method.ReturnType == typeof(object) ? " xsi:type=\"xsd:string\"" : "";
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + Soap + "\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body>"
                + "<" + method.Name + "Response xmlns=\"" + call.NamespaceURI + "\"><" + method.Name + "Result" + type + ">"
                + System.Security.SecurityElement.Escape(Convert.ToString(result)) + "</" + method.Name + "Result></" + method.Name + "Response></soap:Body></soap:Envelope>";
        }
    }
}

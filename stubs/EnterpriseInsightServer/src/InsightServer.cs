// Stand-in for the EnterpriseInsight server's SOAP 1.1 endpoints (ConfigurationService.asmx and
// SecurityService.asmx): replaces the real server with an HttpListener on 127.0.0.1 that reads and
// writes the messages through the data classes of Zennonix.EnterpriseInsight.Services and answers from an InsightStore.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Zennonix.EnterpriseInsight.Services.ConfigurationClient;
using Zennonix.EnterpriseInsight.Services.SecurityClient;

namespace EnterpriseInsightServer
{
	public class InsightServer : IDisposable
	{
		private const string ServiceNamespace = "http://www.soldenex.com/wsdl/ei";
		private const string soapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

		// The Basic credentials the client sends.
		private const string userName = "EmpathyAdmin";
		private const string password = "PASSWORD_PLACEHOLDER";

		private readonly Dictionary<string, Dictionary<string, Operation>> services = new Dictionary<string, Dictionary<string, Operation>>();
		private HttpListener listener;

		private class Operation
		{
			public XmlSerializer Request;
			public XmlSerializer Response;
			public bool HasResult;
			public Func<object[], string, object> Handler;
		}

		public InsightServer(int port, InsightStore store = null)
		{
			Port = port;
			Store = store ?? new InsightStore();

			var config = new Dictionary<string, Operation>();
			Add(config, "GetElements", typeof(Element[]), (a, u) => Store.GetElements((ElementQuery)a[0]), "query", typeof(ElementQuery));
			Add(config, "LoadElementsChunk", typeof(Element[]), (a, u) => Store.LoadElementsChunk((int)a[0], (int)a[1]), "chunkSize", typeof(int), "chunkIndex", typeof(int));
			Add(config, "GetAllAttachedData", typeof(AttachedData[]), (a, u) => Store.GetAllAttachedData());
			Add(config, "GetAttachedData", typeof(AttachedData), (a, u) => Store.GetAttachedData((AttachedDataQuery)a[0]), "query", typeof(AttachedDataQuery));
			Add(config, "SaveElement", typeof(SaveResponse), (a, u) => Store.SaveElement((Element)a[0], u), "element", typeof(Element));
			Add(config, "DeleteElement", null, (a, u) => { Store.DeleteElement((Element)a[0]); return null; }, "element", typeof(Element));
			Add(config, "SaveAttachedData", typeof(SaveResponse), (a, u) => Store.SaveAttachedData((AttachedData)a[0], u), "data", typeof(AttachedData));
			services.Add("ConfigurationService.asmx", config);

			var security = new Dictionary<string, Operation>();
			Add(security, "GetUsers", typeof(User[]), (a, u) => Store.GetUsers((UserQuery)a[0]), "query", typeof(UserQuery));
			Add(security, "GetRoles", typeof(Role[]), (a, u) => Store.GetRoles((RoleQuery)a[0]), "query", typeof(RoleQuery));
			Add(security, "GetUserRights", typeof(UserRights), (a, u) => Store.GetUserRights((int)a[0]), "userId", typeof(int));
			Add(security, "UpdateUserRights", null, (a, u) => { Store.UpdateUserRights((int)a[0], (UserRight[])a[1], (UserRight[])a[2]); return null; },
				"userId", typeof(int), "addedRights", typeof(UserRight[]), "removedRights", typeof(UserRight[]));
			Add(security, "SaveUser", typeof(SaveResponse), (a, u) => Store.SaveUser((User)a[0], u), "user", typeof(User));
			Add(security, "DeleteUser", null, (a, u) => { Store.DeleteUser((User)a[0]); return null; }, "user", typeof(User));
			services.Add("SecurityService.asmx", security);
		}

		public int Port { get; private set; }

		public InsightStore Store { get; private set; }

		/// <summary>
		/// The address to configure as InsightUrl; the client appends "/ConfigurationService.asmx"
		/// and "/SecurityService.asmx".
		/// </summary>
		public string BaseUrl
		{
			get { return "http://127.0.0.1:" + Port + "/EnterpriseInsight"; }
		}

		/// <summary>
		/// Wrapped document/literal messages: the parameters (name, type pairs) are the children of
		/// the method element, the result is the child of the response element.
		/// </summary>
		private static void Add(Dictionary<string, Operation> operations, string name, Type resultType, Func<object[], string, object> handler, params object[] parameters)
		{
			var importer = new XmlReflectionImporter(ServiceNamespace);
			var requestMembers = new XmlReflectionMember[parameters.Length / 2];
			for (int i = 0; i < requestMembers.Length; i++)
			{
				requestMembers[i] = new XmlReflectionMember {MemberName = (string)parameters[2 * i], MemberType = (Type)parameters[2 * i + 1]};
			}
			var responseMembers = resultType == null
				? new XmlReflectionMember[0]
				: new[] {new XmlReflectionMember {MemberName = name + "Result", MemberType = resultType}};
			XmlSerializer[] serializers = XmlSerializer.FromMappings(new XmlMapping[]
				{
					importer.ImportMembersMapping(name, ServiceNamespace, requestMembers, true),
					importer.ImportMembersMapping(name + "Response", ServiceNamespace, responseMembers, true)
				});
			operations.Add(name, new Operation {Request = serializers[0], Response = serializers[1], HasResult = resultType != null, Handler = handler});
		}

		public void Start()
		{
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
			listener.Start();
			var thread = new Thread(Listen) {IsBackground = true, Name = "EnterpriseInsight stand-in"};
			thread.Start(listener);
		}

		public void Stop()
		{
			if (listener != null)
			{
				listener.Close();
				listener = null;
			}
		}

		public void Dispose()
		{
			Stop();
		}

		private void Listen(object state)
		{
			var httpListener = (HttpListener)state;
			while (httpListener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = httpListener.GetContext();
				}
				catch (Exception)
				{
					// Stop closes the listener.
					return;
				}
				ThreadPool.QueueUserWorkItem(c => Handle((HttpListenerContext)c), context);
			}
		}

		private void Handle(HttpListenerContext context)
		{
			HttpListenerResponse response = context.Response;
			try
			{
				string[] segments = context.Request.Url.AbsolutePath.Split('/');
				Dictionary<string, Operation> operations;
				if (!services.TryGetValue(segments[segments.Length - 1], out operations))
				{
					response.StatusCode = 404;
					return;
				}
				string caller = Authenticate(context.Request);
				if (caller == null)
				{
					response.StatusCode = 401;
					response.AddHeader("WWW-Authenticate", "Basic realm=\"EnterpriseInsight\"");
					return;
				}
				string action = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');
				Operation operation;
				if (context.Request.HttpMethod != "POST" || !action.StartsWith(ServiceNamespace + "/")
				    || !operations.TryGetValue(action.Substring(ServiceNamespace.Length + 1), out operation))
				{
					WriteFault(response, "soap:Client", "Unknown action '" + action + "'");
					return;
				}
				object[] arguments;
				try
				{
					arguments = ReadArguments(context.Request, operation, action.Substring(ServiceNamespace.Length + 1));
				}
				catch (Exception ex)
				{
					WriteFault(response, "soap:Client", "Bad request: " + ex.Message);
					return;
				}
				object result;
				try
				{
					result = operation.Handler(arguments, caller);
				}
				catch (Exception ex)
				{
					WriteFault(response, "soap:Server", ex.Message);
					return;
				}
				WriteEnvelope(response, 200, writer => operation.Response.Serialize(writer, operation.HasResult ? new[] {result} : new object[0]));
			}
			finally
			{
				response.Close();
			}
		}

		/// <summary>
		/// Returns the Basic user name when the credentials match, otherwise null.
		/// </summary>
		private string Authenticate(HttpListenerRequest request)
		{
			string header = request.Headers["Authorization"];
			if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
			{
				return null;
			}
			string credentials;
			try
			{
				credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
			}
			catch (FormatException)
			{
				return null;
			}
			return credentials == userName + ":" + password ? userName : null;
		}

		private static object[] ReadArguments(HttpListenerRequest request, Operation operation, string name)
		{
			var document = new XmlDocument();
			document.Load(request.InputStream);
			var namespaces = new XmlNamespaceManager(document.NameTable);
			namespaces.AddNamespace("soap", soapNamespace);
			XmlNode body = document.SelectSingleNode("/soap:Envelope/soap:Body", namespaces);
			XmlElement call = body == null ? null : body.SelectSingleNode("*") as XmlElement;
			if (call == null || call.LocalName != name || call.NamespaceURI != ServiceNamespace)
			{
				throw new InvalidDataException("the body does not hold " + name);
			}
			return (object[])operation.Request.Deserialize(new XmlNodeReader(call));
		}

		private static void WriteFault(HttpListenerResponse response, string code, string text)
		{
			WriteEnvelope(response, 500, writer =>
			{
				writer.WriteStartElement("soap", "Fault", soapNamespace);
				writer.WriteElementString("faultcode", code);
				writer.WriteElementString("faultstring", text);
				// A fault without detail reads as a header fault (SOAP 1.1).
				writer.WriteElementString("detail", "");
				writer.WriteEndElement();
			});
		}

		private static void WriteEnvelope(HttpListenerResponse response, int status, Action<XmlWriter> writeBody)
		{
			var buffer = new MemoryStream();
			using (XmlWriter writer = XmlWriter.Create(buffer, new XmlWriterSettings {Encoding = new UTF8Encoding(false)}))
			{
				writer.WriteStartElement("soap", "Envelope", soapNamespace);
				writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
				writer.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
				writer.WriteStartElement("soap", "Body", soapNamespace);
				writeBody(writer);
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			response.StatusCode = status;
			response.ContentType = "text/xml; charset=utf-8";
			response.ContentLength64 = buffer.Length;
			response.OutputStream.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
		}
	}
}

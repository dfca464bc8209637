// Stand-in for the SRS repository server: the SOAP 1.1 (rpc/encoded) "config" service over HTTP on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SoldeNex.Net.SRS;

namespace SrsServer
{
	/// <summary>
	/// Listens on http://127.0.0.1:port/config and dispatches each SOAP request to the method of
	/// <see cref="ConfigServiceHandler"/> named by the request's wrapper element.
	/// </summary>
	public class RepositoryServer : IDisposable
	{
		public const string ServiceNamespace = "http://api.example/wsdl/srs";
		private const string TypesNamespace = ServiceNamespace + "/encodedTypes";
		private const string SoapEnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
		private const string SoapEncodingNamespace = "http://schemas.xmlsoap.org/soap/encoding/";

		private class Operation
		{
			public MethodInfo Method;
			public XmlSerializer Request;
			public XmlSerializer Response;
		}

		private static Dictionary<string, Operation> operations;

		private readonly int port;
		private readonly ConfigServiceHandler handler;
		private HttpListener listener;
		private Thread thread;

		public RepositoryServer(int port) {
			this.port = port;
			handler = new ConfigServiceHandler();
		}

		public int Port {
			get { return port; }
		}

		public string Url {
			get { return string.Format("http://127.0.0.1:{0}/config", port); }
		}

		/// <summary>The directory of the server's own log files (read by the console calls).</summary>
		public string LogDirectory {
			get { return handler.LogDirectory; }
			set { handler.LogDirectory = value; }
		}

		public void AddUser(string name, string password, AccessLevel level) {
			handler.AddUser(name, password, level);
		}

		/// <summary>Reads users from lines "name:password:AccessLevel"; '#' starts a comment line.</summary>
		public void LoadUsers(string file) {
			foreach (string line in File.ReadAllLines(file)) {
				if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#")) {
					AddUser(line.Trim());
				}
			}
		}

		public void AddUser(string definition) {
			string[] parts = definition.Split(':');
			if (parts.Length != 3) {
				throw new FormatException("A user is given as name:password:AccessLevel, not " + definition);
			}
			AddUser(parts[0], parts[1], (AccessLevel)Enum.Parse(typeof(AccessLevel), parts[2], true));
		}

		public void Start() {
			lock (typeof(RepositoryServer)) {
				if (operations == null) operations = CreateOperations();
			}
			handler.OpenLog(port);
			listener = new HttpListener();
			listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			listener.Start();
			thread = new Thread(Listen) { IsBackground = true, Name = "SrsServer:" + port };
			thread.Start();
		}

		public void Stop() {
			if (listener == null) return;
			try {
				listener.Stop();
				listener.Close();
			}
			catch (ObjectDisposedException) {
			}
			thread.Join(5000);
			listener = null;
			handler.CloseLog();
		}

		public void Dispose() {
			Stop();
		}

		private void Listen() {
			HttpListener l = listener;
			while (l.IsListening) {
				HttpListenerContext context;
				try {
					context = l.GetContext();
				}
				catch (Exception) {
					return;
				}
				ThreadPool.QueueUserWorkItem(state => Process((HttpListenerContext)state), context);
			}
		}

		private void Process(HttpListenerContext context) {
			try {
				byte[] response;
				if (context.Request.HttpMethod != "POST") {
					context.Response.StatusCode = 405;
					response = Encoding.UTF8.GetBytes("POST SOAP 1.1 requests to /config");
				}
				else {
					bool fault;
					response = Handle(context.Request.InputStream, out fault);
					context.Response.StatusCode = fault ? 500 : 200;
					context.Response.ContentType = "text/xml; charset=utf-8";
				}
				context.Response.ContentLength64 = response.Length;
				context.Response.OutputStream.Write(response, 0, response.Length);
				context.Response.OutputStream.Close();
			}
			catch (Exception) {
				try {
					context.Response.Abort();
				}
				catch {
				}
			}
		}

		private byte[] Handle(Stream input, out bool fault) {
			Operation operation = null;
			object result = null;
			Exception error = null;
			try {
				// without normalization, so that CR LF in values (sent unescaped) stays as sent
				XmlTextReader reader = new XmlTextReader(input) { Normalization = false, DtdProcessing = DtdProcessing.Prohibit };
				reader.MoveToContent();
				while (!(reader.NodeType == XmlNodeType.Element && reader.LocalName == "Body" && reader.NamespaceURI == SoapEnvelopeNamespace)) {
					if (!reader.Read()) throw new ArgumentException("The request has no SOAP body");
				}
				reader.Read();
				reader.MoveToContent();
				if (reader.NodeType != XmlNodeType.Element || !operations.TryGetValue(reader.LocalName, out operation)) {
					throw new NotSupportedException(reader.LocalName + " is not supported by this server");
				}
				object[] args = (object[])operation.Request.Deserialize(reader, SoapEncodingNamespace);
				ParameterInfo[] parameters = operation.Method.GetParameters();
				for (int i = 0; i < args.Length; i++) {
					if (args[i] == null && parameters[i].ParameterType.IsValueType) {
						args[i] = Activator.CreateInstance(parameters[i].ParameterType);
					}
				}
				result = handler.Invoke(operation.Method, args);
			}
			catch (TargetInvocationException ex) {
				error = ex.InnerException;
			}
			catch (Exception ex) {
				error = ex;
			}

			fault = error != null;
			MemoryStream stream = new MemoryStream();
			XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), NewLineHandling = NewLineHandling.Entitize });
			writer.WriteStartDocument();
			writer.WriteStartElement("soap", "Envelope", SoapEnvelopeNamespace);
			writer.WriteAttributeString("xmlns", "soapenc", null, SoapEncodingNamespace);
			writer.WriteAttributeString("xmlns", "tns", null, ServiceNamespace);
			writer.WriteAttributeString("xmlns", "types", null, TypesNamespace);
			writer.WriteAttributeString("xmlns", "xsi", null, XmlSchema.InstanceNamespace);
			writer.WriteAttributeString("xmlns", "xsd", null, XmlSchema.Namespace);
			writer.WriteStartElement("soap", "Body", SoapEnvelopeNamespace);
			if (fault) {
				// The client translates faults of the form " **** <exception type> - <message>".
				writer.WriteStartElement("soap", "Fault", SoapEnvelopeNamespace);
				writer.WriteElementString("faultcode", "soap:Server");
				writer.WriteElementString("faultstring", string.Format(" **** {0} - {1}", error.GetType().FullName, error.Message));
				writer.WriteEndElement();
			}
			else {
				writer.WriteAttributeString("soap", "encodingStyle", SoapEnvelopeNamespace, SoapEncodingNamespace);
				object[] values = operation.Method.ReturnType == typeof(void) ? new object[0] : new object[] { result };
				operation.Response.Serialize(writer, values, null, SoapEncodingNamespace);
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Flush();
			return stream.ToArray();
		}

		/// <summary>
		/// One request and one response serializer per public method of the handler; the part
		/// names are the method's parameter names, the response part is "return".
		/// </summary>
		private static Dictionary<string, Operation> CreateOperations() {
			SoapReflectionImporter importer = new SoapReflectionImporter(TypesNamespace);
			importer.IncludeType(typeof(Property));
			List<MethodInfo> methods = new List<MethodInfo>();
			List<XmlMapping> mappings = new List<XmlMapping>();
			foreach (MethodInfo method in typeof(ConfigServiceHandler).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)) {
				if (method.IsSpecialName) continue;
				List<XmlReflectionMember> request = new List<XmlReflectionMember>();
				foreach (ParameterInfo parameter in method.GetParameters()) {
					request.Add(new XmlReflectionMember { MemberName = parameter.Name, MemberType = parameter.ParameterType });
				}
				List<XmlReflectionMember> response = new List<XmlReflectionMember>();
				if (method.ReturnType != typeof(void)) {
					response.Add(new XmlReflectionMember { MemberName = "return", MemberType = method.ReturnType });
				}
				methods.Add(method);
				mappings.Add(importer.ImportMembersMapping(method.Name, ServiceNamespace, request.ToArray(), true, true, false));
				mappings.Add(importer.ImportMembersMapping(method.Name + "Response", ServiceNamespace, response.ToArray(), true, true, false));
			}
			// distinct keys, so that one FromMappings call builds all serializers at once
			for (int i = 0; i < mappings.Count; i++) {
				mappings[i].SetKey(mappings[i].ElementName);
			}
			XmlSerializer[] serializers = XmlSerializer.FromMappings(mappings.ToArray());
			Dictionary<string, Operation> result = new Dictionary<string, Operation>();
			for (int i = 0; i < methods.Count; i++) {
				result[methods[i].Name] = new Operation { Method = methods[i], Request = serializers[2 * i], Response = serializers[2 * i + 1] };
			}
			return result;
		}
	}
}

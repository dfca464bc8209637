/*
 * Typed SOAP client for the server's config service. Each public method packs its arguments into
 * an object array in parameter order, calls the inherited synchronous Invoke with its own method
 * name, and casts element 0 of the reply to its return type. The attribute on each method gives
 * the rpc SOAP action and the request and response wrapper namespaces, all built from
 * ServiceNamespace. UpdateManager reaches the update-path methods through its client and passes
 * the client's session id.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace SoldeNex.Net.SRS
{
	/// <summary>
	/// SOAP 1.1 (rpc/encoded) proxy of the SRS "config" service.
	/// </summary>
	[WebServiceBinding(Name = "ConfigBinding", Namespace = ServiceNamespace)]
	[SoapInclude(typeof(Property))]
	internal class ConfigService : SoapHttpClientProtocol
	{
		/// <summary>
		/// Every action string below is this value plus '#' and the method name; Property's
		/// SoapType attribute repeats the same string as a literal, so the two must change
		/// together.
		/// </summary>
		internal const string ServiceNamespace = "http://api.example/wsdl/srs";

		/// <summary>
		/// Only the endpoint URL is set here; timeouts, credentials and proxy keep the
		/// SoapHttpClientProtocol defaults unless a caller sets them.
		/// </summary>
		public ConfigService(string url) {
			Url = url;
		}

		[SoapRpcMethod(ServiceNamespace + "#GetServerVersion", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public string GetServerVersion() {
			// Invoke finds the attributed method by this name string, so the string must equal the
			// C# method name; the empty array sends no parameters, and element 0 is the return
			// value.
			return (string)Invoke("GetServerVersion", new object[0])[0];
		}

		[SoapRpcMethod(ServiceNamespace + "#GetServerTime", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public DateTime GetServerTime() {
			// If element 0 were null, this unboxing cast would throw NullReferenceException,
			// whereas the string casts only yield null; the same holds for the bool, int and enum
			// returns below.
			return (DateTime)Invoke("GetServerTime", new object[0])[0];
		}

		[SoapRpcMethod(ServiceNamespace + "#LoginMD5", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public string LoginMD5(string userName, string passwordMD5) {
			// Both arguments travel as plain strings; the method does no hashing of its own.
			return (string)Invoke("LoginMD5", new object[] { userName, passwordMD5 })[0];
		}

		[SoapRpcMethod(ServiceNamespace + "#Logout", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public void Logout(string sessionId) {
			// Void operations discard Invoke's result array, so failures reach the caller only as
			// exceptions from Invoke. From here on every method takes the session id first; only
			// the three methods above do not.
			Invoke("Logout", new object[] { sessionId });
		}

		[SoapRpcMethod(ServiceNamespace + "#ClearUpdates", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public void ClearUpdates(string sessionId) {
			Invoke("ClearUpdates", new object[] { sessionId });
		}

		[SoapRpcMethod(ServiceNamespace + "#ChangePassword", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public bool ChangePassword(string sessionId, string oldPasswordMD5, string newPasswordMD5) {
			return (bool)Invoke("ChangePassword", new object[] { sessionId, oldPasswordMD5, newPasswordMD5 })[0];
		}

		[SoapRpcMethod(ServiceNamespace + "#Get", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public ConfigObject Get(string sessionId, DateTime now, string objectName) {
			return (ConfigObject)Invoke("Get", new object[] { sessionId, now, objectName })[0];
		}

		[SoapRpcMethod(ServiceNamespace + "#GetSpecific", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public ConfigObject GetSpecific(string sessionId, DateTime now, string objectName, string[] propertyNames) {
			// Unlike Get, this method passes an explicit array of property names as a fourth
			// argument.
			return (ConfigObject)Invoke("GetSpecific", new object[] { sessionId, now, objectName, propertyNames })[0];
		}

		[SoapRpcMethod(ServiceNamespace + "#GetAccess", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public AccessLevel GetAccess(string sessionId, string pathOrName) {
			return (AccessLevel)Invoke("GetAccess", new object[] { sessionId, pathOrName })[0];
		}

		[SoapRpcMethod(ServiceNamespace + "#GetCount", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public int[] GetCount(string sessionId, string byName, string notByName, int type, string propertyName, string valueLike) {
			// Returns the server's raw counts; ObjectCount wraps an array like this one, treats
			// element 0 as the total and turns null into an empty array.
			return (int[])Invoke("GetCount", new object[] { sessionId, byName, notByName, type, propertyName, valueLike })[0];
		}

		[SoapRpcMethod(ServiceNamespace + "#GetListFast", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public string[] GetListFast(string sessionId, DateTime now, string byName, string notByName, int type, string propertyName, string valueLike, string[] propertyNames) {
			// Eight arguments are sent in the order listed; swapping elements of the array would
			// send values under the wrong parameter names.
			return (string[])Invoke("GetListFast", new object[] { sessionId, now, byName, notByName, type, propertyName, valueLike, propertyNames })[0];
		}

		[SoapRpcMethod(ServiceNamespace + "#Create", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public bool Create(string sessionId, string objectName, ObjectType type, Property[] properties) {
			// The SoapInclude attribute on the class lets the encoded serializer write this
			// Property[] argument; Update below sends one too.
			return (bool)Invoke("Create", new object[] { sessionId, objectName, type, properties })[0];
		}

		[SoapRpcMethod(ServiceNamespace + "#Update", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public bool Update(string sessionId, string objectName, ObjectType type, int status, Property[] properties) {
			return (bool)Invoke("Update", new object[] { sessionId, objectName, type, status, properties })[0];
		}

		[SoapRpcMethod(ServiceNamespace + "#Move", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public bool Move(string sessionId, string oldObjectName, string newObjectName) {
			return (bool)Invoke("Move", new object[] { sessionId, oldObjectName, newObjectName })[0];
		}

		[SoapRpcMethod(ServiceNamespace + "#Delete", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public bool Delete(string sessionId, string objectName) {
			return (bool)Invoke("Delete", new object[] { sessionId, objectName })[0];
		}

		[SoapRpcMethod(ServiceNamespace + "#RegisterService", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public bool RegisterService(string sessionId, string service, int extra) {
			return (bool)Invoke("RegisterService", new object[] { sessionId, service, extra })[0];
		}

		[SoapRpcMethod(ServiceNamespace + "#UnregisterService", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public void UnregisterService(string sessionId, string service) {
			// Returns nothing, unlike RegisterService, whose bool reply is unboxed.
			Invoke("UnregisterService", new object[] { sessionId, service });
		}

		[SoapRpcMethod(ServiceNamespace + "#GenesysLookup", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public string[] GenesysLookup(string sessionId, string objectType, string query, string format) {
			return (string[])Invoke("GenesysLookup", new object[] { sessionId, objectType, query, format })[0];
		}

		[SoapRpcMethod(ServiceNamespace + "#GenesysUpdate", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public int GenesysUpdate(string sessionId, string objectType, int objectDbid, string[] updates) {
			return (int)Invoke("GenesysUpdate", new object[] { sessionId, objectType, objectDbid, updates })[0];
		}

		[SoapRpcMethod(ServiceNamespace + "#ExecuteNonQuery", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public int ExecuteNonQuery(string sessionId, string command) {
			return (int)Invoke("ExecuteNonQuery", new object[] { sessionId, command })[0];
		}

		[SoapRpcMethod(ServiceNamespace + "#ExecuteQuery", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public object[][] ExecuteQuery(string sessionId, string command) {
			// Rows come back as a jagged object[][], and each cell keeps whatever runtime type the
			// encoded reply declared.
			return (object[][])Invoke("ExecuteQuery", new object[] { sessionId, command })[0];
		}

		[SoapRpcMethod(ServiceNamespace + "#AddUpdatePaths", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public void AddUpdatePaths(string sessionId, string[] paths) {
			// UpdateManager.RegisterPaths calls this only while logged in and only with a
			// non-empty path array.
			Invoke("AddUpdatePaths", new object[] { sessionId, paths });
		}

		[SoapRpcMethod(ServiceNamespace + "#ClearUpdatePaths", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public void ClearUpdatePaths(string sessionId) {
			// UpdateManager.ClearUpdatePaths calls this after emptying its local path list, and
			// only while logged in.
			Invoke("ClearUpdatePaths", new object[] { sessionId });
		}

		[SoapRpcMethod(ServiceNamespace + "#GetUpdates", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public string[] GetUpdates(string sessionId) {
			// Polled by UpdateManager on its worker thread. Each string becomes one ConfigObject,
			// and a null reply ends that poll without events.
			return (string[])Invoke("GetUpdates", new object[] { sessionId })[0];
		}

		[SoapRpcMethod(ServiceNamespace + "#ResetConsoleLog", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public void ResetConsoleLog(string sessionId) {
			Invoke("ResetConsoleLog", new object[] { sessionId });
		}

		[SoapRpcMethod(ServiceNamespace + "#GetConsoleLog", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public string GetConsoleLog(string sessionId) {
			return (string)Invoke("GetConsoleLog", new object[] { sessionId })[0];
		}

		[SoapRpcMethod(ServiceNamespace + "#SendConsoleCommand", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public void SendConsoleCommand(string sessionId, string command) {
			Invoke("SendConsoleCommand", new object[] { sessionId, command });
		}

		[SoapRpcMethod(ServiceNamespace + "#GetLogFiles", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public string[] GetLogFiles(string sessionId) {
			return (string[])Invoke("GetLogFiles", new object[] { sessionId })[0];
		}

		[SoapRpcMethod(ServiceNamespace + "#GetLogText", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace)]
		public string GetLogText(string sessionId, string fileName, int startIndex, int length) {
			return (string)Invoke("GetLogText", new object[] { sessionId, fileName, startIndex, length })[0];
		}
	}
}

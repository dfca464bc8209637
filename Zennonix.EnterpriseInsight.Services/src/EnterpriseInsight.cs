/*
 * Builds SOAP clients for the security and configuration services, points them at a caller-given
 * base URL and caches them per URL. Each factory keeps one static dictionary shared by all its
 * instances. Create returns the cached client for a URL, or builds one, runs it through Configure
 * and stores it. ReleaseConnections disposes and drops every cached client, so the next Create for
 * any URL builds a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Services.Protocols;

namespace Zennonix.EnterpriseInsight.Services
{
	public abstract class ServiceFactoryBase
	{
		private const string userAgent = "EmpathyAdmin";
		public static void Configure(SoapHttpClientProtocol service, string url)
		{
			int index = service.Url.IndexOf("EnterpriseInsight/");
			string suffix = service.Url.Substring(index + 17);
			service.Url = url + suffix;

			service.PreAuthenticate = true;
			service.CookieContainer = new CookieContainer();
			service.UseDefaultCredentials = false;
			service.Credentials = new NetworkCredential(userAgent, "PASSWORD_PLACEHOLDER");
			// Timeout is in milliseconds, so each call gives up after 20 seconds.
			service.Timeout = 20000;
			service.UserAgent = userAgent;
		}
	}

	public class SecurityServiceFactory : ServiceFactoryBase, ISecurityServiceFactory
	{
		private static readonly Dictionary<string, SecurityClient.SecurityService> cachedConnections = new Dictionary<string, SecurityClient.SecurityService>();

		public ISecurityService Create(string url)
		{
			SecurityClient.SecurityService cachedConnection;
			// The lock covers only the lookup and the store. Building and configuring the client
			// happen outside it, and the store replaces any entry another thread added in the
			// meantime.
			lock (cachedConnections)
			{
				if (cachedConnections.TryGetValue(url, out cachedConnection))
				{
					return cachedConnection;
				}
			}
			var result = new SecurityClient.SecurityService();
			Configure(result, url);
			lock (cachedConnections)
			{
				cachedConnections[url] = result;
			}
			return result;
		}

		public static void ReleaseConnections()
		{
			lock (cachedConnections)
			{
				foreach (var svc in cachedConnections)
				{
					svc.Value.Dispose();
				}
				cachedConnections.Clear();
			}
		}
	}

	public class ConfigurationServiceFactory : ServiceFactoryBase, IConfigurationServiceFactory
	{
		private static readonly Dictionary<string, ConfigurationClient.ConfigurationService> cachedConnections = new Dictionary<string, ConfigurationClient.ConfigurationService>();

		public IConfigurationService Create(string url)
		{
			ConfigurationClient.ConfigurationService cachedConnection;
			lock (cachedConnections)
			{
				if (cachedConnections.TryGetValue(url, out cachedConnection))
				{
					return cachedConnection;
				}
			}
			var result = new ConfigurationClient.ConfigurationService();
			Configure(result, url);
			lock (cachedConnections)
			{
				cachedConnections[url] = result;
			}
			return result;
		}

		/// <summary>
		/// Clients already returned by Create are disposed here too.
		/// </summary>
		public static void ReleaseConnections()
		{
			lock(cachedConnections)
			{
				foreach (var svc in cachedConnections)
				{
					svc.Value.Dispose();
				}
				cachedConnections.Clear();
			}
		}
	}
}

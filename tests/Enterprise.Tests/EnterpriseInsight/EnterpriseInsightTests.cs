/*
 * Tests the SOAP service clients against an in-process InsightServer. Each test starts its own
 * server on a free loopback port and disposes it through using, so data does not carry over
 * between tests. The tests cover proxy caching and release in the factories, paged element
 * loading, saving and deleting elements with attached data, and users and their rights. The rights
 * test puts roles and a user into the server's Store directly, so the client reads data it did not
 * create.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web.Services.Protocols;
using EnterpriseInsightServer;
using Xunit;
using Zennonix.EnterpriseInsight.Services;
using Zennonix.EnterpriseInsight.Services.ConfigurationClient;
using Zennonix.EnterpriseInsight.Services.SecurityClient;

namespace Enterprise.Tests.EnterpriseInsight
{
	public class EnterpriseInsightTests
	{
		private static InsightServer StartServer()
		{
			// Binding to port 0 makes the OS pick a free port; the probe is stopped so the server
			// can bind that port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			var server = new InsightServer(port);
			server.Start();
			return server;
		}

		[Fact]
		public void FactoriesBuildOneProxyPerUrlAndReleaseDropsThem()
		{
			using (InsightServer server = StartServer())
			{
				var factory = new ConfigurationServiceFactory();
				IConfigurationService service = factory.Create(server.BaseUrl);
				Assert.Equal(server.BaseUrl + "/ConfigurationService.asmx", ((SoapHttpClientProtocol)service).Url);
				// A second Create with the same URL returns the same proxy instance, not an equal
				// copy.
				Assert.Same(service, factory.Create(server.BaseUrl));
				// On a fresh server an empty query returns exactly ServiceRoot and OrgRoot, in
				// that order.
				Assert.Equal(new[] {"ServiceRoot", "OrgRoot"}, service.GetElements(new ElementQuery()).Select(e => e.Name));

				// Any base path works: the proxy keeps only the file name after it.
				ISecurityService security = new SecurityServiceFactory().Create("http://127.0.0.1:" + server.Port + "/ei");
				Assert.Equal("http://127.0.0.1:" + server.Port + "/ei/SecurityService.asmx", ((SoapHttpClientProtocol)security).Url);
				// A fresh server has no roles, so an empty name filter still returns an empty
				// array.
				Assert.Empty(security.GetRoles(new RoleQuery {NameContains = ""}));

				// ReleaseConnections is static on each factory and drops its cached proxies, so
				// the next Create builds a new instance.
				ConfigurationServiceFactory.ReleaseConnections();
				SecurityServiceFactory.ReleaseConnections();
				Assert.NotSame(service, factory.Create(server.BaseUrl));
			}
		}

		[Fact]
		public void ElementHierarchyLoadsInChunks()
		{
			using (InsightServer server = StartServer())
			{
				IConfigurationService service = new ConfigurationServiceFactory().Create(server.BaseUrl);
				var added = new Element {Name = "Empathy", ParentId = 3};
				service.SaveElement(added);

				// Pages hold 3 elements: page 0 has ids 1 to 3, page 1 has id 4 and the newly
				// saved element, and page 2 is past the end.
				Assert.Equal(new[] {1, 2, 3}, service.LoadElementsChunk(3, 0).Select(e => e.Id));
				Element[] last = service.LoadElementsChunk(3, 1);
				Assert.Equal(new[] {4, added.Id}, last.Select(e => e.Id));
				Assert.Equal(3, last[1].ParentId);
				// Past the end an empty array comes back, not null: the loader stops on a short page.
				Assert.Empty(service.LoadElementsChunk(3, 2));
			}
		}

		[Fact]
		public void ElementAndAttachedDataAreSavedAndDeleted()
		{
			using (InsightServer server = StartServer())
			{
				IConfigurationService service = new ConfigurationServiceFactory().Create(server.BaseUrl);
				var area = new Element {Name = "Inbound", ParentId = 3};
				service.SaveElement(area);
				// The group points to area.Id, which SaveElement wrote back into the area object.
				var group = new Element {Name = "Sales", Description = "Empathy AB12", ParentId = area.Id};
				service.SaveElement(group);
				var data = new ServiceData {ElementId = group.Id, Name = "Sales", Description = "http://empathy/", AgentGroup1Name = "Q:AB12"};
				service.SaveAttachedData(data);
				Assert.NotEqual(0, data.Id);
				// The server writes Id and CreatedBy back into the object that was passed in.
				Assert.Equal("EmpathyAdmin", data.CreatedBy);

				var query = new AttachedDataQuery {DataType = AttachedDataType.Service, ElementId = group.Id};
				var read = (ServiceData)service.GetAttachedData(query);
				Assert.Equal("Q:AB12", read.AgentGroup1Name);
				Assert.IsType<ServiceData>(service.GetAllAttachedData().Single());
				// A query for a different data type on the same element returns null, not an empty
				// object.
				Assert.Null(service.GetAttachedData(new AttachedDataQuery {DataType = AttachedDataType.Team, ElementId = group.Id}));

				service.DeleteElement(area);
				// Deleting the area also removes its child group, so element 3 has no children
				// left, and the group's attached data is gone.
				Assert.Empty(service.GetElements(new ElementQuery {ParentId = 3}));
				Assert.Null(service.GetAttachedData(query));
			}
		}

		[Fact]
		public void UserIsSavedReadAndDeleted()
		{
			using (InsightServer server = StartServer())
			{
				ISecurityService service = new SecurityServiceFactory().Create(server.BaseUrl);
				var user = new User {Name = "jdoe", LastName = " ", PasswordEncrypted = SecureStringEI.Encrypt("secret")};
				service.SaveUser(user);
				Assert.NotEqual(0, user.Id);

				// EncryptPasswordsSpecified must be set with EncryptPasswords, as the
				// XML-serialized proxy sends an optional value field only when its Specified flag
				// is true.
				var query = new UserQuery {NameEquals = "jdoe", EncryptPasswords = true, EncryptPasswordsSpecified = true};
				User read = service.GetUsers(query).Single();
				Assert.Equal(user.Id, read.Id);
				Assert.Equal("secret", SecureStringEI.Decrypt(read.PasswordEncrypted));

				service.DeleteUser(read);
				Assert.Empty(service.GetUsers(query));
				// After the user is deleted, asking for its rights returns null instead of an
				// empty set.
				Assert.Null(service.GetUserRights(user.Id));
			}
		}

		[Fact]
		public void UserRightsFollowRolesAndElements()
		{
			using (InsightServer server = StartServer())
			{
				// The second role is added alongside the one sought, so the "manager" filter has
				// to tell them apart and still matches "EI Manager" despite the different case.
				server.Store.AddRole("EI Agent");
				Role managers = server.Store.AddRole("EI Manager");
				int userId = server.Store.AddUser("jdoe", "secret");
				ISecurityService service = new SecurityServiceFactory().Create(server.BaseUrl);

				Role role = service.GetRoles(new RoleQuery {NameContains = "manager"}).Single();
				Assert.Equal(managers.Id, role.Id);
				// The updater starts from the current rights and collects AddedRights and
				// RemovedRights as the difference to send.
				var updater = new UserRightsUpdater(service.GetUserRights(userId));
				updater.AddRole(role);
				updater.AddElement(3);
				service.UpdateUserRights(userId, updater.AddedRights, updater.RemovedRights);

				updater = new UserRightsUpdater(service.GetUserRights(userId));
				// One role plus one element gives two rights.
				Assert.Equal(2, service.GetUserRights(userId).Rights.Length);
				updater.AddRole(role);
				updater.RemoveAllElements();
				updater.AddElement(3);
				// Adding the same role and element back after removing every element leaves no net
				// change, so no update is needed.
				Assert.False(updater.RequiresUpdate);

				// Denying element 3 swaps its rights: a right with Deny set is added and the old
				// right without Deny is removed.
				updater.DenyElement(3);
				Assert.Equal(new[] {true}, updater.AddedRights.Select(r => r.Deny));
				Assert.Equal(new[] {false}, updater.RemovedRights.Select(r => r.Deny));
				service.UpdateUserRights(userId, updater.AddedRights, updater.RemovedRights);
				UserRight element = service.GetUserRights(userId).Rights.Single(r => r.Type == UserRightType.Element);
				Assert.True(element.Deny);
			}
		}
	}
}

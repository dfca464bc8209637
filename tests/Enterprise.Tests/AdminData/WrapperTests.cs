/*
 * Checks the wrapper classes that the admin program puts around service records: the getters
 * checked read their record, and the setters checked write it, set IsModified and raise
 * PropertyChanged, with some values translated on the way. The Change helper runs one setter and
 * asserts all three effects. Further tests cover a tenant parameter falling back to its
 * definition's default, the conversion between record and text box line breaks, and the XML form
 * of a theme.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Xunit;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Data.Security;
using Zennonix.Empathy.Services.ConfigurationClient;
using Tenant = Zennonix.Empathy.Services.ConfigurationClient.Tenant;
using Role = Zennonix.Empathy.Services.SecurityClient.Role;
using User = Zennonix.Empathy.Services.SecurityClient.User;

namespace Enterprise.Tests.AdminData
{
    /// <summary>
    /// Works on records built in memory, with no service or kernel.
    /// </summary>
    public class WrapperTests
    {
        // Sets a property through the wrapper and checks the notification, the modified flag and the record.
        static void Change(object wrapper, string property, Action set, Func<bool> written)
        {
            // Collects every property name the wrapper reports while the setter runs.
            var changed = new List<string>();
            ((INotifyPropertyChanged)wrapper).PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            var modified = wrapper.GetType().GetProperty("IsModified");
            // IsModified is cleared first, so true afterwards can only come from this setter; it
            // is reached by reflection because the helper takes any wrapper type.
            modified.SetValue(wrapper, false, null);
            set();
            Assert.True(written(), property + " not written to the record");
            Assert.True((bool)modified.GetValue(wrapper, null), property + " did not mark the wrapper modified");
            Assert.Contains(property, changed);
        }

        [Fact]
        public void ConfigurationWrappersReadAndWriteTheirRecords()
        {
            var group = new Group { Id = 7, Name = "Sales", Hash = "h1", LdapGroupMatch = "cn=x", OverflowCount = 2 };
            var g = new EmpathyGroup(null, group);
            Assert.Equal(7, g.Id);
            Assert.Equal("Sales", g.Name);
            // LdapGroup reads the record's LdapGroupMatch.
            Assert.Equal("cn=x", g.LdapGroup);
            Change(g, "Name", () => g.Name = "Support", () => group.Name == "Support");
            Change(g, "OverflowCount", () => g.OverflowCount = 5, () => group.OverflowCount == 5);
            // Writing the value the record already holds leaves the wrapper unmodified.
            g.IsModified = false;
            g.LdapGroup = "cn=x";
            Assert.False(g.IsModified);

            var tenant = new Tenant { Id = 3, Name = "T", Hash = "th", State = ObjectState.Existing };
            var t = new EmpathyTenant(tenant);
            Assert.Equal(ObjectState.Existing, t.State);
            Change(t, "State", () => t.State = ObjectState.Delete, () => tenant.State == ObjectState.Delete);
            Change(t, "Description", () => t.Description = "d", () => tenant.Description == "d");
            // UpdateTenant swaps in the new record, and the properties then read from it.
            t.UpdateTenant(new Tenant { Id = 4, Name = "U" });
            Assert.Equal(4, t.Id);
            Assert.Equal("U", t.Name);

            var server = new Zennonix.Empathy.Services.ConfigurationClient.Server { Id = 2, Type = ServerType.Media, Host = "127.0.0.1", Port = 80 };
            var s = new EmpathyServer(server);
            Assert.Equal(ServerType.Media, s.Type);
            Change(s, "Port", () => s.Port = 8080, () => server.Port == 8080);

            var module = new Module { Id = 1, Name = "Chat", ScriptPath = "a.js" };
            var m = new EmpathyModule(module);
            Assert.Equal("a.js", m.ScriptPath);
            Change(m, "ClassName", () => m.ClassName = "C", () => module.ClassName == "C");

            var tenantModule = new TenantModule { Id = 5, Name = "Chat", Parameters = "a\n\nb\n" };
            var tm = new EmpathyTenantModule(tenantModule);
            // The parameters hold the lines a and b plus empty lines, and only the two non-empty
            // lines count.
            Assert.Equal(2, tm.ParameterCount);
            Change(tm, "LogLevel", () => tm.LogLevel = 3, () => tenantModule.LogLevel == 3);

            var localeItem = new TenantLocaleItem { Id = 9, Name = "Greeting", Module = "Chat" };
            var li = new EmpathyTenantLocaleItem(localeItem);
            // ToString joins module and name with a dot.
            Assert.Equal("Chat.Greeting", li.ToString());
            Change(li, "Value", () => li.Value = "Hi", () => localeItem.Value == "Hi");
        }

        [Fact]
        public void SecurityWrappersReadAndWriteTheirRecords()
        {
            var record = new User { Id = 11, Name = "agent", Title = "Dr", UserType = Zennonix.Empathy.Services.SecurityClient.UserType.Agent, FailedLoginCount = 3 };
            var u = new EmpathyUser(null, null, record);
            Assert.Equal(11, u.Id);
            Assert.Equal("Dr", u.Title);
            // An Agent record is not a super user, and setting SuperUser makes the record a
            // Supervisor.
            Assert.False(u.SuperUser);
            Change(u, "SuperUser", () => u.SuperUser = true, () => record.UserType == Zennonix.Empathy.Services.SecurityClient.UserType.Supervisor);
            // Setting a password also resets the failed login count, here from 3 to 0.
            Change(u, "Password", () => u.Password = "pw", () => record.Password == "pw" && record.FailedLoginCount == 0);
            Change(u, "Name", () => u.Name = "agent2", () => record.Name == "agent2");

            var role = new Role { Id = 4, Name = "Admins", TenantId = 1 };
            var r = new EmpathyRole(null, role);
            Assert.Equal(1, r.TenantId);
            Change(r, "TenantId", () => r.TenantId = 2, () => role.TenantId == 2);
            Change(r, "Description", () => r.Description = "all", () => role.Description == "all");
            r.UpdateRole(new Role { Id = 5, Name = "Other" });
            // UpdateRole swaps the record in the same way as UpdateTenant.
            Assert.Equal(5, r.Id);
        }

        [Fact]
        public void ParameterWithoutRecordFallsBackToDefinitionDefault()
        {
            var definition = new TenantParameterDefinition { Key = "Crm", Type = TenantParameterType.Integrations, DefaultValue = "url=a\nkey=b" };
            // With no record, Id falls back to 0, Name to null, and Value to the definition's
            // default with each \n shown as \r\n.
            var parameter = new EmpathyTenantParameter(null, definition);
            Assert.Equal(0, parameter.Id);
            Assert.Null(parameter.Name);
            Assert.Equal("url=a\r\nkey=b", parameter.Value);
        }

        [Fact]
        public void ParameterValueRoundTripsMultilineText()
        {
            var record = new TenantParameter { Name = "Greeting", Value = "line1\nline2" };
            var parameter = new EmpathyTenantParameter(record, new TenantParameterDefinition { Key = "Greeting" });
            // Records hold \n line ends while the wrapper shows \r\n; writing converts back.
            Assert.Equal("line1\r\nline2", parameter.Value);
            Change(parameter, "Value", () => parameter.Value = "a\r\nb\r\nc", () => record.Value == "a\nb\nc");
            Assert.Equal("a\r\nb\r\nc", parameter.Value);
            // Both conversions pass null through.
            Assert.Null(Model.ToMultilineText(null));
            Assert.Null(Model.FromMultilineText(null));
        }

        [Fact]
        public void ThemeRoundTripsThroughXml()
        {
            var theme = new Theme { Name = "Blue" };
            // unchecked lets a colour with the top bit set be kept as a negative int and read back
            // bit for bit.
            theme.Colors.Add(new ThemeColor { OriginalColor = unchecked((int)0xFF112233), NewColor = 0x445566, Name = "Header" });
            theme.Templates.Add(new ThemeTemplate { Type = TemplateType.Portal, Xml = "<div a=\"1\">x & y</div>" });
            theme.Screenshots.Add(new byte[] { 1, 2, 3 });
            var serializer = new XmlSerializer(typeof(Theme));
            var text = new StringWriter();
            serializer.Serialize(text, theme);
            // The template XML is written as CDATA, so its quotes and ampersand stay unescaped and
            // come back unchanged.
            Assert.Contains("<![CDATA[<div a=\"1\">x & y</div>]]>", text.ToString());

            var read = (Theme)serializer.Deserialize(new StringReader(text.ToString()));
            Assert.Equal("Blue", read.Name);
            var color = Assert.Single(read.Colors);
            Assert.Equal(unchecked((int)0xFF112233), color.OriginalColor);
            Assert.Equal(0x445566, color.NewColor);
            Assert.Equal("Header", color.Name);
            var template = Assert.Single(read.Templates);
            Assert.Equal(TemplateType.Portal, template.Type);
            Assert.Equal("<div a=\"1\">x & y</div>", template.Xml);
            Assert.Equal(new byte[] { 1, 2, 3 }, Assert.Single(read.Screenshots));
        }
    }
}

/*
 * Checks how license and server group objects read values from a ConfigObject whose keys are
 * slash-separated paths, how the signed text of a license is formed, and that a license without a
 * valid signature fails validation. Licence builds a complete Viewer 2.1 license with a chosen
 * seat text, so seat parsing can be tried with numeric, zero and non-numeric values.
 */
using System;
using System.Linq;
using SoldeNex.LicenseServer.Support;
using SoldeNex.Net.SRS;
using Xunit;

namespace Enterprise.Tests.LicenseServerSupport
{
    public class LicenseTests
    {
        private static LicenseObject Licence(string seats)
        {
            var configObject = new ConfigObject("Licenses/Group1/Viewer", ObjectType.Application);
            configObject["Product/Name"] = "Viewer";
            configObject["Product/Version"] = "2.1";
            // Multiple features are separated by tabs.
            configObject["Product/Features"] = "Print\tExport";
            configObject["License/Seats"] = seats;
            configObject["License/ExpirationDate"] = "2030-06-30";
            configObject["Third Party License/Type"] = "OEM";
            configObject["Third Party License/Seats"] = "5";
            configObject["description"] = "not signed";
            return new LicenseObject(configObject);
        }

        [Fact]
        public void LicenceObjectReadsItsConfigObject()
        {
            var licence = Licence("25");
            Assert.Equal("Licenses/Group1/Viewer", licence.Name);
            Assert.Equal("Viewer", licence.Product.Name);
            Assert.Equal("2.1", licence.Product.Version);
            // Features come back in the order of the tab-separated text.
            Assert.Equal(new[] { "Print", "Export" }, licence.Features);
            Assert.False(licence.IsUnlimited);
            Assert.Equal(25, licence.Seats);
            Assert.Equal(new DateTime(2030, 6, 30), licence.ExpirationDate);
            Assert.Equal("OEM", licence.ThirdPartyType);
            Assert.Equal(5, licence.ThirdPartySeats);

            // Zero seats marks the licence as unlimited, and Seats then reports the 100000000
            // asserted below.
            Assert.True(Licence("0").IsUnlimited);
            Assert.Equal(100000000, Licence("0").Seats);
            // Seat text that is not a number reads as 0 rather than throwing.
            Assert.Equal(0, Licence("many").Seats);
            // Missing keys give defaults: DateTime.MinValue for the expiry and no features.
            Assert.Equal(DateTime.MinValue, new LicenseObject(new ConfigObject("L", ObjectType.Application)).ExpirationDate);
            Assert.Empty(new LicenseObject(new ConfigObject("L", ObjectType.Application)).Features);
        }

        [Fact]
        public void ServerGroupObjectReadsCustomerAndServerList()
        {
            var configObject = new ConfigObject("Groups/Main", ObjectType.Application);
            configObject["Customer/Name"] = "Example Ltd";
            // Tabs in the address become CRLF line breaks in CustomerAddress.
            configObject["Customer/Address"] = "1 Main St\tSpringfield";
            configObject["Customer/Contact"] = "Ann";
            // Entries are separated by tabs and their fields by '|'. "header" and "broken" have no
            // fields and "id-3||no host" has an empty host, so only the id-1 and id-2 entries come
            // back; the extra fourth field on id-2 is ignored.
            configObject["Server/List"] = "header\tid-1|host1|first\tbroken\tid-2|host2|second|extra\tid-3||no host";
            var group = new ServerGroupObject(configObject);

            // GroupName is the last segment of the object's path.
            Assert.Equal("Main", group.GroupName);
            Assert.Equal("Example Ltd", group.CustomerName);
            Assert.Equal("1 Main St\r\nSpringfield", group.CustomerAddress);
            var servers = group.ServerList.ToArray();
            Assert.Equal(new[] { "host1", "host2" }, servers.Select(s => s.HostName));
            Assert.True(servers[1].Identifier == "id-2");
            Assert.Equal("second", servers[1].Description);
        }

        [Fact]
        public void UnsignedOrTamperedLicenceFailsSignatureValidator()
        {
            // No key is made: the validator holds a key header without a body.
            var validator = new SignatureValidator(new byte[12]);
            var licence = Licence("25");
            // Without Security/Signature, Validate returns false instead of throwing.
            Assert.False(validator.Validate(licence));

            // Once a signature value is present, Validate is expected to throw an
            // ArgumentException or one of its subclasses.
            licence.ConfigObject["Security/Signature"] = Convert.ToBase64String(new byte[128]);
            Assert.ThrowsAny<ArgumentException>(() => validator.Validate(licence));
        }

        [Fact]
        public void InformationIsTheSortedSignedText()
        {
            var configObject = new ConfigObject("Licenses/Viewer", ObjectType.Application);
            configObject["b"] = "2";
            configObject["a"] = "1";
            configObject["empty"] = "";
            configObject["history"] = "h";
            configObject["Security/Signature"] = "s";
            // Trace: the last segment of the name, "Viewer", comes first, then a=1 and b=2 in key
            // order, each line ending in CRLF; the empty value, history and Security/Signature are
            // left out.
            Assert.Equal("Viewer\r\na=1\r\nb=2\r\n", new LicenseObject(configObject).Information);
        }
    }
}

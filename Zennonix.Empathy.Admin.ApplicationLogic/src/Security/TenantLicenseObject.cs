using System;
using System.Collections.Generic;
using System.Security;

using SoldeNex.LicenseServer.Support;
using SoldeNex.Net.SRS;

using Zennonix.Empathy.Admin.ApplicationLogic.Properties;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    /// <summary>
    /// The signed base licence of a tenant, built from its licence parameters (MaxUsers,
    /// MaxSessions, MaxSurfaceUsers, MaxSurfaceSessions, ValidUntil, Signature). Building it never
    /// fails; the date and the signature against the embedded public key are checked in Validate.
    /// </summary>
    internal class TenantLicenseObject : SignedObject
    {
        private static readonly string[] countParameters = { "MaxUsers", "MaxSessions", "MaxSurfaceUsers", "MaxSurfaceSessions" };

        public TenantLicenseObject(Dictionary<string, TenantParameter> baseLicenseParameters, ITenant tenant)
            : base(CreateLicenseObject(baseLicenseParameters, tenant))
        {
        }

        private static ConfigObject CreateLicenseObject(Dictionary<string, TenantParameter> parameters, ITenant tenant)
        {
            var obj = new ConfigObject(tenant.Name, ObjectType.Producer);
            obj["Customer/Name"] = tenant.Name;
            obj["Customer/Hash"] = tenant.Hash;
            foreach (var name in countParameters)
            {
                obj["License/" + name] = GetValue(parameters, name);
            }
            obj["License/ValidUntil"] = GetValue(parameters, "ValidUntil");
            obj["Security/Signature"] = GetValue(parameters, "Signature");
            return obj;
        }

        private static string GetValue(Dictionary<string, TenantParameter> parameters, string name)
        {
            TenantParameter parameter;
            return parameters.TryGetValue(name, out parameter) && parameter.Value != null ? parameter.Value : string.Empty;
        }

        /// <summary>
        /// Throws when the date is missing, malformed or past (see FeatureLicenseObject); otherwise
        /// true only for a signature the embedded public key confirms.
        /// </summary>
        public bool Validate(DateTime currentTenantTime)
        {
            DateTime validUntil = FeatureLicenseObject.ParseValidationDate(ConfigObject["License/ValidUntil"]);
            if (validUntil.Date.AddDays(1) <= currentTenantTime)
                throw new SecurityException("License expired; Update validation date and signature");
            return new SignatureValidator(Resources.PublicKey).Validate(this);
        }
    }
}

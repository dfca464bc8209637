/*
 * Wraps a feature license for one tenant as a signed config object and checks it. The constructor
 * turns the tenant's signature string into fields of a ConfigObject, normalizes the date to
 * yyyy-MM-dd, and hands the object to SignedObject. Validate reads that date back and rejects the
 * license once the tenant's current time reaches the following day. Otherwise it returns the
 * verdict of a validator built from the public key in the project resources.
 */
using System;
using System.Globalization;
using System.Security;

using SoldeNex.LicenseServer.Support;
using SoldeNex.Net.SRS;

using Zennonix.Empathy.Admin.ApplicationLogic.Properties;
using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    internal class FeatureLicenseObject : SignedObject
    {
        /// <summary>
        /// One validator, created once from the resource key, is shared by all instances.
        /// </summary>
        private static readonly ISignatureValidator signatureValidator =
            new SignatureValidator(Resources.PublicKey);

        public FeatureLicenseObject(string signature, string featureName, ITenant tenant)
            : base(CreateLicenseObject(signature, featureName, tenant))
        {
        }

        private static ConfigObject CreateLicenseObject(string signature, string featureName, ITenant tenant)
        {
            // A producer-type object named after the tenant; the customer fields below tie it to
            // that tenant.
            var obj = new ConfigObject(tenant.Name, ObjectType.Producer);
            // The signature string is "signature|date", optionally followed by
            // "|concurrent|named".
            var fields = signature.Split('|');
            obj["Customer/Name"] = tenant.Name;
            obj["Customer/Hash"] = tenant.Hash;
            obj["License/Feature"] = featureName;
            // fields[1] is read unconditionally, so the string needs at least one '|'.
            obj["Security/Signature"] = fields[0];
            // Whichever input format was accepted, the stored value is yyyy-MM-dd, the only format
            // Validate parses.
            obj["License/ValidUntil"] = ParseValidationDate(fields[1])
                .ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // Both user counts are stored only when there are at least four fields; a third field
            // on its own is dropped.
            if (fields.Length > 3)
            {
                obj["License/ConcurrentUsers"] = fields[2];
                obj["License/NamedUsers"] = fields[3];
            }
            return obj;
        }

        /// <summary>
        /// Accepts dd.MM.yyyy or MM/dd/yyyy under the invariant culture, so the separator (a dot or
        /// a slash) decides whether the day or the month comes first. Extra whitespace is allowed.
        /// Null, empty or any other format raises SecurityException.
        /// </summary>
        internal static DateTime ParseValidationDate(string value)
        {
            if (string.IsNullOrEmpty(value))
                throw new SecurityException("No validation date specified");
            DateTime validUntil;
            if (!DateTime.TryParseExact(
                    value,
                    new[] { "dd.MM.yyyy", "MM/dd/yyyy" },
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite |
                    DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeUniversal,
                    out validUntil))
            {
                throw new SecurityException("Validation date is not formatted as dd.MM.yyyy or MM/dd/yyyy");
            }
            return validUntil;
        }

        /// <param name="currentTenantTime">
        /// This is necessary because validation dates are upper limits and client machines
        /// may have the wrong timezone or time zone offset.
        /// </param>
        public bool Validate(DateTime currentTenantTime)
        {
            DateTime validUntil = DateTime.ParseExact(
                ConfigObject["License/ValidUntil"],
                "yyyy-MM-dd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal);
            // The license stays valid through the whole ValidUntil day. The limit becomes midnight
            // at the start of the next day, and any current time at or after that counts as
            // expired.
            var validDateTime = validUntil.Date.AddDays(1);
            // Expiry throws rather than returning false; a false result comes only from the
            // signature check.
            if (validDateTime <= currentTenantTime)
                throw new SecurityException("License expired; Update validation date and signature");
            return signatureValidator.Validate(this);
        }
    }
}

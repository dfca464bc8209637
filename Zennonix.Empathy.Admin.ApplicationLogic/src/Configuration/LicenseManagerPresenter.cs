/*
 * Keeps one tenant's license parameters in memory so a view can read and edit them, writes changed
 * ones back to the configuration service, and checks license signatures. Setting TenantId saves
 * any pending edits and then reloads everything for the new tenant. GetLicenses sorts the tenant's
 * parameters into base entries (the fixed names in licenseParamaterNames) and feature entries
 * (names ending in "$license"). It also keeps a snapshot of their loaded values, so that Update
 * writes only entries that are new or changed. Feature removal is sent to the service at once
 * rather than waiting for Update.
 */
using Ninject.Core;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public class LicenseManagerPresenter: PresenterBase<ILicenseManagerView>, ILicenseManagerPresenter
    {
        /// <summary>
        /// Base license entries keyed by parameter name; values are edited in place by
        /// SetBaseParameter.
        /// </summary>
        private readonly Dictionary<string, TenantParameter> baseLicenseParameters = new Dictionary<string, TenantParameter>();
        private readonly Dictionary<string, TenantParameter> featureLicenseParameters = new Dictionary<string, TenantParameter>();
        private readonly Dictionary<string, TenantParameter> invalidFeatureLicenseParameters = new Dictionary<string, TenantParameter>();
        /// <summary>
        /// Values as loaded by GetLicenses, used by Update to detect edits; entries added later
        /// have no key here and so always count as changed.
        /// </summary>
        private readonly Dictionary<string, string> originalLicenseParameters = new Dictionary<string, string>();
        private int tenantId;

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        [Inject]
        public ISystemService SystemService { get; set; }

        private readonly List<string> licenseParamaterNames = new List<string>
        {
            "MaxUsers", "MaxSessions", "MaxSurfaceUsers", "MaxSurfaceSessions", "ValidUntil", "Signature"
        };
        
        public int TenantId
        {
            get
            {
                return tenantId;
            }
            set
            {
                // The id is stored before Update, but Update saves each parameter with its own
                // TenantId, so edits go back to the tenant they were loaded or created for. Update
                // must run before GetLicenses, because GetLicenses clears the dictionaries and
                // would discard unsaved edits.
                this.tenantId = value;
                this.Update();
                this.GetLicenses();
            }
        }

        private void GetLicenses()
        {
            // Clearing first keeps the Add calls below from throwing on keys left from a previous
            // tenant; a name returned twice by the service would still make Add throw
            // ArgumentException.
            this.Clear();
            var tenantParameters =
                this.ConfigurationService.GetTenantParameters(this.tenantId).ToList();
            foreach (var parameter in tenantParameters.Where(parameter => licenseParamaterNames.Contains(parameter.Name)))
            {
                this.baseLicenseParameters.Add(parameter.Name, parameter);
                this.originalLicenseParameters.Add(parameter.Name, parameter.Value);
            }
            foreach (var parameter in tenantParameters.Where(parameter => parameter.Name.EndsWith("$license")))
            {
                this.featureLicenseParameters.Add(parameter.Name, parameter);
                this.originalLicenseParameters.Add(parameter.Name, parameter.Value);
            }
        }

        public string GetBaseParameter(string name)
        {
            // Returns null for a name that was not loaded or set, rather than throwing.
            if (!this.baseLicenseParameters.ContainsKey(name))
            {
                return null;
            }
            return this.baseLicenseParameters[name].Value;
        }

        public void SetBaseParameter(string name, string value)
        {
            TenantParameter tenantParameter;
            if (!this.baseLicenseParameters.TryGetValue(name, out tenantParameter))
            {
                // A missing name becomes a new entry for the current tenant; it is absent from the
                // snapshot, so the next Update saves it.
                tenantParameter = new TenantParameter { TenantId = this.tenantId, Name = name };
                this.baseLicenseParameters[name] = tenantParameter;
            }
            tenantParameter.Value = value;
        }

        public void Clear()
        {
            this.baseLicenseParameters.Clear();
            this.featureLicenseParameters.Clear();
            this.invalidFeatureLicenseParameters.Clear();
            this.originalLicenseParameters.Clear();
        }

        public List<TenantParameter> GetFeatures()
        {
            return this.featureLicenseParameters.Values.ToList();
        }

        public void AddFeature(string name, string signature)
        {
            TenantParameter tenantParameter;
            // Features are keyed by the given name plus "$license", so AddFeature("X", s) stores
            // under "X$license".
            if (!this.featureLicenseParameters.TryGetValue(name + "$license", out tenantParameter))
            {
                tenantParameter = new TenantParameter { TenantId = this.tenantId, Name = name + "$license", Value = signature };
                this.featureLicenseParameters.Add(tenantParameter.Name, tenantParameter);
            }
            else
            {
                tenantParameter.Value = signature;
                // Reassigns the same object already in the dictionary; only the Value change has
                // effect.
                this.featureLicenseParameters[name + "$license"] = tenantParameter;
            }
        }

        public bool ValidateLicense()
        {
            // Any exception from the service calls or from Validate is reported as an invalid
            // license, not rethrown.
            TenantLicenseObject licenseObject = new TenantLicenseObject(this.baseLicenseParameters, this.TenantRepository.Get(this.tenantId));
            try
            {
                var outputDateTime = DateTime.UtcNow;
                // On servers at version 2.12 or later, validation uses the tenant's local time
                // instead of UTC.
                if (SystemService.IsMinServerVersion("2.12"))
                {
                    outputDateTime = ConfigurationService.AdjustToTenantTime(this.tenantId, DateTime.UtcNow);
                }
                return licenseObject.Validate(outputDateTime);
            }
            catch
            {
                return false;
            }
        }

        private void Update()
        {
            string originalValue;

            foreach (var baseLicense in this.baseLicenseParameters)
            {
                // Saved when no snapshot value exists (new entry) or the value differs; unchanged
                // entries produce no service call. Removals are not handled here, since
                // RemoveLicense deletes directly.
                if (!this.originalLicenseParameters.TryGetValue(baseLicense.Key, out originalValue) || originalValue != baseLicense.Value.Value)
                {
                    this.ConfigurationService.SaveTenantParameter(baseLicense.Value);
                }
            }

            foreach (var feature in this.featureLicenseParameters)
            {
                if (!this.originalLicenseParameters.TryGetValue(feature.Key, out originalValue) || originalValue != feature.Value.Value)
                {
                    this.ConfigurationService.SaveTenantParameter(feature.Value);
                }
            }
        }

        public bool RemoveLicense(LicenseType type)
        {
            try
            {
                // The key is built from the enum name, for example a value named X maps to
                // "X$license". A missing key makes the indexer throw KeyNotFoundException, which
                // the catch below turns into false.
                var toRemove = this.featureLicenseParameters[type + "$license"];
                if (toRemove != null)
                {
                    // Deletes on the service first and drops the local entry only if the delete
                    // did not throw.
                    this.ConfigurationService.DeleteTenantParameter(toRemove);
                    this.featureLicenseParameters.Remove(type + "$license");
                }
            }
            catch (Exception)
            {
                return false;
            }
            
            return true;
        }

        public LicenseType ValidateFeature(string signature)
        {
            var tenant = this.TenantRepository.Get(this.tenantId);
            LicenseType type = LicenseType.Invalid;
            var outputDateTime = DateTime.UtcNow;
            if (SystemService.IsMinServerVersion("2.12"))
            {
                outputDateTime = ConfigurationService.AdjustToTenantTime(this.tenantId, DateTime.UtcNow);
            }
            // Tries each license type in declaration order and returns the first whose validation
            // succeeds, so an earlier type wins if several would match. If any attempt throws, the
            // loop stops and Invalid is returned even if a later type might match.
            foreach (LicenseType licenseType in Enum.GetValues(typeof(LicenseType)))
            {
                try
                {
                    FeatureLicenseObject featureLicenseObject = new FeatureLicenseObject(signature, licenseType.ToString(), tenant);
                    if (featureLicenseObject.Validate(outputDateTime))
                    {
                        type = licenseType;
                        break;
                    }
                }
                catch
                {
                    type = LicenseType.Invalid;
                    break;
                }
            }
            return type;
        }
    }
}

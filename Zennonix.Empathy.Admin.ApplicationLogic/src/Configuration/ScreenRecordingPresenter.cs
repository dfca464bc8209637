/*
 * Keeps the selected tenant's local recording settings in a cache keyed by parameter name, and
 * reloads it from the configuration service on a pool thread at injection and on every tenant
 * change. A reload clears the cache, keeps only the recognised recording names, then fills in and
 * saves defaults for names the tenant lacks. Reads and writes by the view go through the same
 * cache. Each write is saved to the service at once. One lock on the cache dictionary keeps
 * reloads, reads and writes from running at the same time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using System.Threading;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public class ScreenRecordingPresenter : PresenterBase<IScreenRecordingView>, IScreenRecordingPresenter
    {
        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        private int tenantId;
        /// <summary>
        /// Holds only names from recordingParameterNames, and it also serves as the lock object for
        /// all access to the cache and tenantId.
        /// </summary>
        private readonly Dictionary<string, TenantParameter> recordingParameters = new Dictionary<string, TenantParameter>();
        /// <summary>
        /// Whitelist for both loading and SetRecordingParameter; names outside it are never cached
        /// or saved.
        /// </summary>
        private readonly List<string> recordingParameterNames = new List<string> { "LocalRecordingEnabled", "LocalRecordingRecordingMode", "LocalRecordingPath", "LocalRecordingMachinePath", "LocalRecordingFilename", "LocalRecorderType", "LocalRecordingPauseAllowed", "LocalRecordingStartMode", "LocalRecordingMaskAgentVideo", "LocalRecordingFrameRate", "LocalRecordingQualityFactor" };
        /// <summary>
        /// Path, machine path and agent-video masking have no default, so they stay absent until
        /// set, and GetRecordingParameter returns an empty string for them.
        /// </summary>
        private readonly Dictionary<string, string> recordingParameterDefaults = new Dictionary<string, string> { { "LocalRecordingEnabled", "Off" }, { "LocalRecordingRecordingMode", "VideoAudio" }, { "LocalRecordingFilename", "!TIMESTAMP!_!CUSTOMERID!" }, { "LocalRecorderType", "BuildinRecorder" }, { "LocalRecordingPauseAllowed", "Yes" }, { "LocalRecordingStartMode", "Recording" }, { "LocalRecordingFrameRate", "5" }, { "LocalRecordingQualityFactor", "1" } };

        [Subscribe("Tenant.Changed", Thread = DeliveryThread.Background)]
        public void OnTenantChanged(object sender, EventArgs e)
        {
            // The reload runs on a pool thread and takes turns with other reloads and changes on
            // the cached parameters; View.UpdateFields is called off the UI thread.
            ThreadPool.QueueUserWorkItem(UpdatePresenter);
        }

        /// <summary>
        /// Injection triggers the first reload; the localization service argument is not used by
        /// the shown body.
        /// </summary>
        [Inject]
        public void Initialize(ILocalizationService localizationService)
        {
            ThreadPool.QueueUserWorkItem(UpdatePresenter);
        }

        /// <summary>
        /// Shared by Initialize and OnTenantChanged, so two reloads may be queued close together;
        /// the lock makes them run one after the other.
        /// </summary>
        private void UpdatePresenter(object state)
        {
            lock (recordingParameters)
            {
                // Read under the lock so that a concurrent SetRecordingParameter creates new
                // parameters for the same tenant the cache was loaded for.
                tenantId = TenantRepository.SelectedTenantId;

                GetRecordingParameters();
            }
            // The first reload can end before the presenter has its view; the view then shows the
            // values itself when it is shown.
            var view = View;
            if (view != null)
            {
                view.UpdateFields();
            }
        }

        private void GetRecordingParameters()
        {
            recordingParameters.Clear();
            IEnumerable<TenantParameter> parameters = ConfigurationService.GetTenantParameters(tenantId);
            // A list result is used as is; any other sequence is copied once before filtering.
            IList<TenantParameter> parameterList = parameters as IList<TenantParameter> ?? parameters.ToList();
            foreach (TenantParameter parameter in parameterList.Where(parameter => recordingParameterNames.Contains(parameter.Name)))
            {
                // Add throws if the service returns two parameters with the same recognised name.
                recordingParameters.Add(parameter.Name, parameter);
            }

            // Runs while UpdatePresenter still holds the lock, so defaults are added before any
            // read can see a partly filled cache.
            CheckAndCreateDefaults();
        }

        public string GetRecordingParameter(string name)
        {
            lock (recordingParameters)
            {
                // A name that is not in the cache, recognised or not, yields an empty string
                // rather than an exception.
                if (!recordingParameters.ContainsKey(name))
                {
                    return string.Empty;
                }
                return recordingParameters[name].Value;
            }
        }

        public void SetRecordingParameter(string name, string value)
        {
            // Unrecognised names are dropped silently, before the lock is taken.
            if (!recordingParameterNames.Contains(name))
            {
                return;
            }

            lock (recordingParameters)
            {
                if (!recordingParameters.ContainsKey(name))
                {
                    // A new parameter takes the tenantId of the most recent reload; its value is
                    // assigned on the next line.
                    recordingParameters.Add(name, new TenantParameter { Name = name, TenantId = tenantId });
                }
                recordingParameters[name].Value = value;
                // One service save per call, made while holding the lock, so a reload waits until
                // the save returns.
                ConfigurationService.SaveTenantParameter(recordingParameters[name]);
            }
        }

        private void CheckAndCreateDefaults() 
        {
            TenantParameter newParam;
            
            foreach (var recordingParameterDefault in recordingParameterDefaults)
            {
                // Only missing names get a default; a stored value, even an empty one, is kept.
                // For example, a tenant storing LocalRecordingFrameRate "10" keeps 10, while an
                // absent one gets "5" saved.
                if (!recordingParameters.ContainsKey(recordingParameterDefault.Key))
                {
                    TenantParameter p = new TenantParameter {Name = recordingParameterDefault.Key, Value = recordingParameterDefault.Value, TenantId = tenantId};
                    newParam = p;
                    recordingParameters.Add(recordingParameterDefault.Key, newParam);
                    ConfigurationService.SaveTenantParameter(newParam);
                }

            }
        }
    }
}

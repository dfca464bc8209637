/*
 * Wraps a TenantModule for editing. LogLevel, Load and Parameters change the record only when the
 * new value differs. Parameters holds newline-separated entries, which ParameterCount counts on
 * each read.
 */
using System;

using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.Data.Configuration
{
    public class EmpathyTenantModule : EmpathyObject, ITenantModule
    {
        public const string ParameterSeparator = "\n";

        public EmpathyTenantModule(TenantModule module) : base(module)
        {
            TenantModule = module;
        }

        public TenantModule TenantModule { get; set; }

        /// <summary>
        /// The cast selects the Name declared on DbObject; this setter changes the record without
        /// marking the object modified or calling OnPropertyChanged.
        /// </summary>
        public override string Name { get { return ((DbObject)TenantModule).Name; } set { ((DbObject)TenantModule).Name = value; } }
        public int LogLevel { get { return TenantModule.LogLevel; } set { if (TenantModule.LogLevel != value) { TenantModule.LogLevel = value; IsModified = true; OnPropertyChanged("LogLevel"); } } }
        public bool Load { get { return TenantModule.Load; } set { if (TenantModule.Load != value) { TenantModule.Load = value; IsModified = true; OnPropertyChanged("Load"); } } }
        public string Parameters { get { return TenantModule.Parameters; } set { if (TenantModule.Parameters != value) { TenantModule.Parameters = value; IsModified = true; OnPropertyChanged("Parameters"); } } }

        public int ParameterCount
        {
            get
            {
                // Null counts as empty and empty entries are dropped, so "a=1\n\nb=2\n" gives 2.
                var parameterValues = (Parameters ?? "").Split(new string[] { ParameterSeparator }, StringSplitOptions.RemoveEmptyEntries);
                return parameterValues.Length;
            }
        }
	}
}

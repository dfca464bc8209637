using System;

namespace Zennonix.Empathy.Admin.Data.Configuration
{
	/// <summary>
	/// One entry of the tenant or group parameter definition XML: the parameter key, its kind and
	/// the value used while the tenant has stored none.
	/// </summary>
	[Serializable]
	public class TenantParameterDefinition
	{
        public string Key { get; set; }
        public TenantParameterType Type { get; set; }
        public string DefaultValue { get; set; }
	}
}

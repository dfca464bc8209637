using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.Data.Configuration
{
    public class EmpathyTenantParameter : EmpathyObject, ITenantParameter
    {
        public TenantParameter Parameter { get; private set; }
        public TenantParameterDefinition Definition { get; private set; }

        /// <summary>
        /// Converts between the stored value and multiline text for editing, using Model in both
        /// directions. Without a record (an Integrations entry) the definition's default is read.
        /// </summary>
        public string Value
        {
            get
            {
                return Model.ToMultilineText(Parameter != null ? Parameter.Value : Definition.DefaultValue);
            }
            set
            {
                Parameter.Value = Model.FromMultilineText(value);
                IsModified = true;
                OnPropertyChanged("Value");
            }
        }

        public EmpathyTenantParameter(TenantParameter parameter, TenantParameterDefinition definition) : base(parameter)
        {
            Parameter = parameter;
            Definition = definition;
        }
    }
}

/*
 * Declares the kinds of tenant parameter and an editable parameter view that pairs a stored
 * TenantParameter with its TenantParameterDefinition.
 */
using System;
using System.ComponentModel;

using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.Data.Configuration
{
    /// <summary>
    /// Members have implicit values from 0 (Category) to 9 (Integrations), so inserting or
    /// reordering one renumbers every member after it.
    /// </summary>
    public enum TenantParameterType
    {
        Category,      
        Text,        
        Integer,     
        TimeSpan,    
        Selection,
        Password,
        TextLocalized,
        Decimal,
        MultiLanguage,
        Integrations
    }

    public interface ITenantParameter : INotifyPropertyChanged
    {
        TenantParameter Parameter { get; }
        TenantParameterDefinition Definition { get; }

        Boolean IsModified { get; }
        Int32 Id { get; }
        String Name { get; set; }
        String Description { get; set; }
        String Value { get; set; }
    }
}

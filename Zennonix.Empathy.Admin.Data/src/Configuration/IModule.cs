/*
 * Editable script-module view implemented by EmpathyModule. Module exposes the wrapped record, and
 * Id, IsModified and SetAsModified come from outside that class.
 */
using System;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.Data.Configuration
{
    public interface IModule
    {
        Module Module { get; }

        Int32 Id { get; }

        Boolean IsModified { get; }

        String Name { get; set; }

        String Description { get; set; }

        String ScriptPath { get; set; }

        String ClassName { get; set; }

        String InstanceName { get; set; } 

        void SetAsModified();
    }
}

/*
 * Wraps a configuration-service Module for editing: the script path, class and instance properties
 * write through to it, mark the object modified and call OnPropertyChanged. UpdateModule swaps in
 * a refreshed record.
 */
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.Data.Configuration
{
	public class EmpathyModule : EmpathyObject, IModule
	{
        /// <summary>
        /// The setter is public, so assigning here replaces the record without the UpdateObject
        /// call that UpdateModule makes.
        /// </summary>
        public Module Module { get; set; }
        public string ScriptPath { get { return Module.ScriptPath; } set { Module.ScriptPath = value; IsModified = true; OnPropertyChanged("ScriptPath"); } }
        public string ClassName { get { return Module.ClassName; } set { Module.ClassName = value; IsModified = true; OnPropertyChanged("ClassName"); } }
        public string InstanceName { get { return Module.InstanceName; } set { Module.InstanceName = value; IsModified = true; OnPropertyChanged("InstanceName"); } }

        public EmpathyModule(Module module) : base(module)
        {
            Module = module;
        }

        public void UpdateModule(Module updatedModule)
        {
            Module = updatedModule;
            UpdateObject(updatedModule);
        }
    }
}

/*
 * Editable tenant view that raises property change notifications. Id and Hash are read-only, and
 * SetAsModified is declared alongside IsModified.
 */
using System;
using System.ComponentModel;

using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.Data.Configuration
{
    public interface ITenant : INotifyPropertyChanged
    {
        Int32 Id { get; }

        Boolean IsModified { get; }

        String Name { get; set; }

        String Title { get; set; }

        String Description { get; set; }

        String Address { get; set; }

        String Contact { get; set; }

        ObjectState State { get; set; }

        String Hash { get; }

        void SetAsModified();
    }
}

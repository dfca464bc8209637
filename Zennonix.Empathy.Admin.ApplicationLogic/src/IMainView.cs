using System;
using System.Collections.Generic;
using Ninject.Framework.WinForms;

namespace Zennonix.Empathy.Admin.ApplicationLogic
{
    /// <summary>
    /// The main window: hosts the documents and the start page and log panes.
    /// </summary>
    public interface IMainView : IView
    {
        void Close();
        void ToggleVisibility(MainFormComponent component);
        IEnumerable<T> FindAllDocuments<T>(Predicate<T> match);
        T FocusDocument<T>(Func<T> creator);
    }
}

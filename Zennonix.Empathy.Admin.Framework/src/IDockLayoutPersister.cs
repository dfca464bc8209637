/*
 * Loads and saves the layout of a dock panel that belongs to the assigned form.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using System.Windows.Forms;
    using WeifenLuo.WinFormsUI.Docking;

    public interface IDockLayoutPersister
    {
        Form Form { get; set; }

        void Load(DockPanel dockPanel);

        void Save(DockPanel dockPanel);
    }
}

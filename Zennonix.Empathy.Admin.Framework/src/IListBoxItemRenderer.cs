/*
 * Measures and draws items of type T in an owner-drawn list box.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using System.Drawing;
    using System.Windows.Forms;

    public interface IListBoxItemRenderer<in T>
    {
        Size Measure(T item);

        void Draw(T item, DrawItemEventArgs e);
    }
}

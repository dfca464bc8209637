/*
 * Checks that the reported abuse document sorts by column, filters and deletes over the two seeded
 * reports, from agents anna and ben.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using Zennonix.Empathy.Admin;
using Zennonix.Empathy.Services;

namespace Enterprise.Tests.Admin
{
    // The reported abuse document (View.ReportedAbuse) over the stand-in's two seeded reports.
    public class ReportedAbuseTests : AdminTestBase
    {
        [Fact]
        public void ReportedAbuseIsSortedFilteredAndDeleted()
        {
            var view = Open<ReportedAbuseView>("View.ReportedAbuse");
            var list = Named<ListView>(view, "abuseList");
            System.Func<string[]> agents = () => list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray();
            // OnColumnClick is protected, so it is invoked through reflection to raise the
            // column-click handling without a mouse.
            var columnClick = typeof(ListView).GetMethod("OnColumnClick", BindingFlags.Instance | BindingFlags.NonPublic);

            // Newest first; a click on the agent column sorts by agent, a second one turns it round.
            Assert.Equal(new[] { "ben", "anna" }, agents());
            // The first click on column 1 sorts the agents ascending, and a second click on the
            // same column reverses the order.
            columnClick.Invoke(list, new object[] { new ColumnClickEventArgs(1) });
            Assert.Equal(new[] { "anna", "ben" }, agents());
            columnClick.Invoke(list, new object[] { new ColumnClickEventArgs(1) });
            Assert.Equal(new[] { "ben", "anna" }, agents());

            // The filter "AN" matches anna regardless of case, but not ben.
            Named<TextBox>(view, "abuseFilter").Text = "AN";
            Assert.Equal(new[] { "anna" }, agents());
            list.Items[0].Selected = true;
            Named<Button>(view, "deleteAbuse").PerformClick();
            Assert.Empty(agents());
            // Only anna's report is deleted from the store.
            Assert.Equal(new[] { "ben" }, kernel.Get<IConfigurationService>().GetReportedAbuse(1).Select(a => a.Agent));
        }
    }
}

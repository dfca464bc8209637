/*
 * Tests CSV conversion and parsing, the waiting formula compiler and the status manager. The CSV
 * test sends a DataTable to text and back and checks that a parse failure names its line. A parse
 * of an unterminated last field runs on a worker task with a time limit, so a parse that never
 * returns fails the test instead of hanging. The status test installs a synchronization context
 * that runs posted callbacks at once, so the label and bar are updated before each assert. It puts
 * the previous context back afterwards.
 */
using System;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using Zennonix.Empathy.Admin.ApplicationLogic;
using Zennonix.Empathy.Admin.ApplicationLogic.Tools;
using Zennonix.Empathy.WebService.ImportExport;
using Zennonix.Empathy.WebService.ImportExport.Csv;

namespace Enterprise.Tests.ApplicationLogic
{
    public class ToolsTests
    {
        [Fact]
        public void CsvRoundTripKeepsQuotedFieldsAndAParseErrorNamesItsLine()
        {
            var table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("Text");
            // This field holds both the separator and quotes, so on write it must be quoted with
            // its quotes escaped.
            table.Rows.Add("a", "x;\"y\"");
            table.Rows.Add("b", "plain");
            // The embedded newline must survive, so the parser cannot split rows on every line
            // break.
            table.Rows.Add("c", "two\nlines");

            var back = DataTableConverter.ConvertToDataTable(DataTableConverter.ConvertToCsv(table, CultureInfo.InvariantCulture));

            Assert.Equal(new[] { "Name", "Text" }, new[] { back.Columns[0].ColumnName, back.Columns[1].ColumnName });
            Assert.Equal(3, back.Rows.Count);
            Assert.Equal("x;\"y\"", back.Rows[0]["Text"]);
            Assert.Equal("plain", back.Rows[1]["Text"]);
            Assert.Equal("two\nlines", back.Rows[2]["Text"]);
            // Trailing blank lines add no rows: "A;B\n1;2\n\n" gives the header and one data row.
            Assert.Equal(1, DataTableConverter.ConvertToDataTable("A;B\n1;2\n\n").Rows.Count);

            var parser = new CsvParser { Separator = ";", Source = "A;B\r\n1;2\r\n3;\"open\r\n" };
            Assert.False(parser.Parse());
            Assert.Contains("Line 3", parser.ErrorText);

            // A malformed last line without a line break ends the parse too.
            var unterminated = new CsvParser { Separator = ";", Source = "A;B\r\n1;\"open" };
            var parse = Task.Run(() => unterminated.Parse());
            // The wait is capped at 10000 ms so that a parse that never ends fails the test
            // instead of blocking it.
            Assert.True(parse.Wait(10000));
            Assert.False(parse.Result);
            Assert.Contains("Line 2", unterminated.ErrorText);
        }

        [Fact]
        public void WaitingFormulaCompilesRunsAndReportsABrokenFormula()
        {
            // Compile returns an object whose Calculate runs the formula: with Entered set to 2,
            // Waiting becomes 2 + 3 = 5.
            var customer = WaitingFormulaCompiler.Compile("StatsQueue.Waiting = StatsQueue.Entered + 3;\r\n");
            customer.StatsQueue.Entered = 2;
            customer.Calculate();
            Assert.Equal(5, customer.StatsQueue.Waiting);
            Assert.Equal("Group", customer.Group.Name);

            // A formula with no right-hand side raises SyntaxErrorException, and its message
            // starts with the line position "Ln 1,".
            var error = Assert.Throws<SyntaxErrorException>(() => WaitingFormulaCompiler.Compile("StatsQueue.Waiting = ;\r\n"));
            Assert.StartsWith("Ln 1,", error.Message);
        }

        /// <summary>
        /// Runs each posted callback at once on the posting thread, so the effects are visible as
        /// soon as the call returns.
        /// </summary>
        private class ImmediateContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { d(state); }
        }

        [Fact]
        public void StatusManagerShowsAtMostThreeLinesAndDrivesTheProgressBar()
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new ImmediateContext());
            try
            {
                var status = new StatusManager(new Zennonix.Empathy.Admin.LocalizationService());
                var label = new ToolStripStatusLabel();
                var bar = new ToolStripProgressBar { Available = false };
                status.Attach(new StatusControlConfiguration { TextLabel = label, ProgressBar = bar });

                status.Show("CustomMessage", "a\nb\nc\nd");
                // Four lines are cut to the first three, followed by a "..." line.
                Assert.Equal("a\nb\nc\n...", label.Text);

                status.Progress(150);
                // A progress of 150 ends as 100, the bar's default maximum, and makes the hidden
                // bar visible.
                Assert.Equal(100, bar.Value);
                Assert.True(bar.Available);

                status.StartProgress();
                Assert.Equal(ProgressBarStyle.Marquee, bar.Style);

                // Stopping hides the bar again and resets its value to 0.
                status.StopProgress();
                Assert.False(bar.Available);
                Assert.Equal(0, bar.Value);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }
    }
}

/*
 * Calls Form1's private AddResultsFromNode by reflection on a bare form holding only its chart and
 * tree, filled from the sample results database, to check that a run node selected together with
 * one of its own leaves adds each result only once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace EPFDResultsView.Tests
{
    /// <summary>Form1's add buttons, driven as their handlers drive them.</summary>
    public class Form1Tests
    {
        [DisplayFact]
        public void ARunSelectedWithOneOfItsResultsAddsEachResultOnce()
        {
            Form1 form = ResultsDb.FormParts();
            form.EPFDResult = ResultsDb.Open(form, ResultsDb.New(ResultsDb.Rows));
            form.EPFDResult.populateResultsTreeView();
            TreeNode run = form.tvmsRuns.Nodes[0];
            var rst = new Dictionary<long, Result.ResultStatus>();
            MethodInfo add = typeof(Form1).GetMethod("AddResultsFromNode", BindingFlags.NonPublic | BindingFlags.Instance);

            // as btAddSelectedTV_Click does for the selected run node and its first leaf
            foreach (TreeNode n in new[] { run, run.Nodes[0] })
                add.Invoke(form, new object[] { n, rst });

            // Run 1 holds results 1, 2 and 3, and its first leaf is result 2, which is reached
            // both through the run and on its own.
            Assert.Equal(new[] { 1L, 2L, 3L }, rst.Keys.OrderBy(k => k));
            // Result 2, reached twice, still reports Added.
            Assert.Equal(Result.ResultStatus.Added, rst[2]);
        }
    }
}

/*
 * Loads an EPFD results database through the shared Result object, lets the user pick results, and
 * plots them. Results are picked either from a run grid and result grid or from a multi-select
 * tree. OpenDB fills the run tables and tree, adding results fills DTCompareResults and the
 * compare grid, and btPlot_Click plots the compare rows selected there. For exactly two curves,
 * btPlot_Click also builds a difference table. The chart supports zooming by dragging a rectangle,
 * and right-click returns to the bounds saved by the last plot. The mouse handlers share
 * bHaveMouse, bRect, ptOriginal and ptLast to track one drag from press to release.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Media;
using System.IO;
using MultiSelectTreeview;

namespace EPFDResultsView
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Shared data holder. It owns the DataSet tables (DTRun, DTResults, DTCompareResults) and
        /// the plot lists that the handlers below read and write.
        /// </summary>
        public Result EPFDResult;

        /// <summary>
        /// Controls that follow the form's size. Each entry is built with four flags and its Resize
        /// is called on every SizeChanged.
        /// </summary>
        List<ResizingControls> rctrl;
        public Form1()
        {
            // Created before InitializeComponent and given this form, so it exists before any
            // control or command-line open can use it.
            EPFDResult = new Result(this);
            // Called before any control is created, so the whole form is laid out after Windows
            // has marked the process DPI aware.
            SetProcessDPIAware();
            InitializeComponent();
            rctrl = new List<ResizingControls>();
            // Entries are resized in list order on every size change. The flag patterns differ per
            // control, and tvmsRuns is registered with the same flags as dgResults.
            rctrl.Add(new ResizingControls(tabControl1, this, true, true, false, false));
            rctrl.Add(new ResizingControls(dgRuns, this, true, false, false, false));
            rctrl.Add(new ResizingControls(dgResults, this, true, true, false, false));
            rctrl.Add(new ResizingControls(chart1, this, true, true, false, false));
            rctrl.Add(new ResizingControls(dgView, this, false, true, true, false));
            rctrl.Add(new ResizingControls(dgCompare, this, true, false, false, true));
            rctrl.Add(new ResizingControls(btAddSelected, this, false, false, false, true));
            rctrl.Add(new ResizingControls(btPlot, this, false, false, false, true));
            rctrl.Add(new ResizingControls(lbPlot, this, false, false, false, true));
            rctrl.Add(new ResizingControls(cbLimit, this, false, false, false, true));
            rctrl.Add(new ResizingControls(cbShowLegend, this, false, false, false, true));
            rctrl.Add(new ResizingControls(cbCap, this, false, false, false, true));
            rctrl.Add(new ResizingControls(tbCap, this, false, false, false, true));
            rctrl.Add(new ResizingControls(btCopyPlot, this, false, false, true, true));
            rctrl.Add(new ResizingControls(tvmsRuns, this, true, true, false, false));
            rctrl.Add(new ResizingControls(btAddSelectedTV, this, false, false, true, true));
            rctrl.Add(new ResizingControls(cbTreeView, this, false, false, false, true));
            
            // Must run after InitializeComponent, because it replaces chart1's areas and legends
            // with the single area and legend the rest of the form indexes as [0].
            chartAreaInit();

            this.SizeChanged += new EventHandler(Form1_SizeChanged);
            chart1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.chart1_MouseClick);
            chart1.MouseDown += new System.Windows.Forms.MouseEventHandler(MyMouseDown);
            chart1.MouseMove += new System.Windows.Forms.MouseEventHandler(MyMouseMove);
            chart1.MouseUp += new System.Windows.Forms.MouseEventHandler(MyMouseUp);
            // Element 0 is the program path, so a count above one means a database path was passed
            // as the first argument and is opened at start-up.
            string[] commandLineArgs = System.Environment.GetCommandLineArgs();
            if (commandLineArgs.Count() > 1)
                OpenDB(commandLineArgs[1]);
        }
        [DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();
        /// <summary>
        /// Rebuilds the only chart area and legend from scratch, so btPlot_Click can call it to
        /// drop any zoom or colour changes. The X axis carries EPFD values, with a minor grid every
        /// 2 units. The Y axis is a logarithmic percentage axis fixed from 1e-7 to 100, which
        /// btPlot_Click later saves as the full-view Y range.
        /// </summary>
        private void chartAreaInit()
        {
 
            chart1.ChartAreas.Clear();
            chart1.Legends.Clear();
            chart1.ChartAreas.Add(new ChartArea());

            chart1.ChartAreas[0].AxisX.Interval = 10;
            chart1.ChartAreas[0].AxisX.IntervalAutoMode = IntervalAutoMode.VariableCount;
            chart1.ChartAreas[0].AxisX.IntervalOffsetType = DateTimeIntervalType.Number;
            chart1.ChartAreas[0].AxisX.IntervalType = DateTimeIntervalType.Number;
            chart1.ChartAreas[0].AxisX.LabelStyle.Interval = 2;
            chart1.ChartAreas[0].AxisX.LineDashStyle = ChartDashStyle.Dash;
            chart1.ChartAreas[0].AxisX.MajorGrid.LineDashStyle = ChartDashStyle.Dash;
            chart1.ChartAreas[0].AxisX.MinorGrid.Enabled = true;
            chart1.ChartAreas[0].AxisX.MinorGrid.Interval = 2;
            chart1.ChartAreas[0].AxisX.MinorGrid.IntervalOffsetType = DateTimeIntervalType.Number;
            chart1.ChartAreas[0].AxisX.MinorGrid.IntervalType = DateTimeIntervalType.Number;
            chart1.ChartAreas[0].AxisX.MinorGrid.LineColor = Color.DimGray;
            chart1.ChartAreas[0].AxisX.MinorGrid.LineDashStyle = ChartDashStyle.Dot;
            chart1.ChartAreas[0].AxisX2.Enabled = AxisEnabled.False;
            chart1.ChartAreas[0].AxisX2.MajorGrid.LineDashStyle = ChartDashStyle.Dash;
            chart1.ChartAreas[0].AxisY.Crossing = double.MinValue;

            chart1.ChartAreas[0].AxisY.IsLogarithmic = true;
            chart1.ChartAreas[0].AxisY.LineDashStyle = ChartDashStyle.Dash;
            chart1.ChartAreas[0].AxisY.MajorGrid.LineDashStyle = ChartDashStyle.Dash;
            chart1.ChartAreas[0].AxisY.Maximum = 100;
            chart1.ChartAreas[0].AxisY.MinorGrid.Enabled = true;
            chart1.ChartAreas[0].AxisY.MinorGrid.Interval = 1;
            chart1.ChartAreas[0].AxisY.MinorGrid.IntervalType = DateTimeIntervalType.Number;
            chart1.ChartAreas[0].AxisY.MinorGrid.LineColor = Color.DimGray;
            chart1.ChartAreas[0].AxisY.MinorGrid.LineDashStyle = ChartDashStyle.DashDot;
            chart1.ChartAreas[0].AxisY2.IsLogarithmic = true;
            chart1.ChartAreas[0].AxisY2.Maximum = 100;
            chart1.ChartAreas[0].AxisY.IsLogarithmic = true;
            chart1.ChartAreas[0].AxisY.Maximum = 100;
            chart1.ChartAreas[0].AxisY.Minimum = 1e-7;
            chart1.ChartAreas[0].AxisY.MajorTickMark.Interval = 10;

            chart1.ChartAreas[0].AxisX.LabelStyle.Format = "#.##";

            Legend l = new Legend();
            l.AutoFitMinFontSize = 9;
            l.BorderColor = Color.DimGray;
            l.DockedToChartArea = "ChartArea1";
            l.Docking = Docking.Bottom;
            l.Name = "Legend1";
            l.TextWrapThreshold = 0;
            chart1.Legends.Add(l);

            // A cursor interval of 0 lets the crosshair follow the mouse to any value instead of
            // snapping to a grid step.
            chart1.ChartAreas[0].CursorX.Interval = 0;
            chart1.ChartAreas[0].CursorY.Interval = 0;
            
            chart1.ChartAreas[0].CursorX.LineColor = Color.Black;
            // Width 1 is the visible state. MyMouseMove switches the widths between 0 and 1
            // depending on whether the pointer is inside the plot area.
            chart1.ChartAreas[0].CursorX.LineWidth = 1;
            chart1.ChartAreas[0].CursorX.LineDashStyle = ChartDashStyle.Dash;
            chart1.ChartAreas[0].CursorX.Interval = 0;
            chart1.ChartAreas[0].CursorY.LineColor = Color.Black;
            chart1.ChartAreas[0].CursorY.LineWidth = 1;
            chart1.ChartAreas[0].CursorY.LineDashStyle = ChartDashStyle.Dash;
            chart1.ChartAreas[0].CursorY.Interval = 0;
        }

        /// <summary>
        /// Fires on every size change, including those during start-up, and lets each registered
        /// entry reposition or resize its control.
        /// </summary>
        private void Form1_SizeChanged(object sender, EventArgs e)
        {
            foreach (ResizingControls rc in rctrl)
                rc.Resize(this);
        }
        
        
        #region SelectingFiles
        #region rundb

        private void btInputDB_Click(object sender, EventArgs e)
        {

            // Only an OK result opens a file. Cancelling leaves the current database and all grids
            // as they are.
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                OpenDB(openFileDialog1.FileName);

            }


        }

        /// <summary>
        /// Shared by the browse button and the command-line path. The textbox and cur_filename are
        /// set before Initiate, so on failure the textbox still shows the rejected path while the
        /// grids keep their old sources. On success the run grid is bound and the result, compare
        /// and view grids are unbound, so nothing from a previous database stays on screen.
        /// </summary>
        void OpenDB(String file)
        {
            tbResultsDB.Text = EPFDResult.cur_filename = file;
            if (!EPFDResult.Initiate())
                return;
            EPFDResult.populateResultsTreeView();
            dgRuns.DataSource = EPFDResult.db.Tables["DTRun"];
            dgRuns.ClearSelection();
            dgResults.DataSource = null;
            dgCompare.DataSource = null;
            dgView.DataSource = null;
        }

        private void dgRuns_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks arrive with RowIndex -1 and are ignored.
            if (e.RowIndex > -1)
            {
                dgResults.DataSource = EPFDResult.db.Tables["DTResults"];
                // Filters the shared DTResults view on the clicked run. The id is inserted as bare
                // text, so run_id = 7 gives the filter "[run_id]=7". btAddSelected_Click relies on
                // this same filtered view when no row is selected.
                EPFDResult.db.Tables["DTResults"].DefaultView.RowFilter = "[run_id]=" + dgRuns.Rows[e.RowIndex].Cells["run_def_id"].Value.ToString();
                dgResults.Columns["db_filename"].Visible = false;
                dgResults.Columns["epfd_type"].Visible = false;
                dgResults.Columns["service"].Visible = false;
                dgResults.Columns["worst_es_lat"].Visible = false;
                dgResults.Columns["worst_es_long"].Visible = false;
                dgResults.Columns["sw_name"].Visible = false;
                dgResults.Columns["run_id"].Visible = false;
                dgResults.Columns["ex_ntc_id"].Visible = false;
                dgResults.Columns["result_id"].Visible = false;
                dgResults.Columns["worst_gso_long"].Visible = false;
                // Placed second in display order, and the ascending sort on it groups the run's
                // results by EPFD type.
                dgResults.Columns["EPFD Type"].DisplayIndex = 1;
                dgResults.Columns["dish_size"].DefaultCellStyle.Format = "#.##";
                dgResults.Sort(this.dgResults.Columns["EPFD Type"], ListSortDirection.Ascending);
            }
        }

        /// <summary>
        /// Shortcut that adds a whole run. It filters to the clicked run, selects every visible
        /// result and adds them all as if the add button were pressed.
        /// </summary>
        private void dgRuns_CellContentDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            dgRuns_CellClick(sender, e);
            dgResults.SelectAll();
            btAddSelected_Click(sender, e);
        }

        private void btAddSelected_Click(object sender, EventArgs e)
        {
            // Maps each result id to the status AddResult returned, so the warnings below can list
            // ids per status. Dictionary.Add throws if the same id occurs twice.
            Dictionary<long, Result.ResultStatus> rst = new Dictionary<long, Result.ResultStatus>();
            foreach (DataGridViewRow r in dgResults.SelectedRows)
                rst.Add(Convert.ToInt64(r.Cells["result_id"].Value), EPFDResult.AddResult(Convert.ToInt64(r.Cells["result_id"].Value)));
            if (dgResults.SelectedRows.Count == 0)
            {
                // The DefaultView keeps the RowFilter of the run picked in dgRuns, so with nothing
                // selected only the results of that run are added.
                foreach (DataRowView r in EPFDResult.db.Tables["DTResults"].DefaultView)
                    rst.Add(Convert.ToInt64(r["result_id"]), EPFDResult.AddResult(Convert.ToInt64(r["result_id"])));
            }
            // Refreshed before the warnings so the compare grid already shows what was added while
            // the message boxes are open.
            PopulateCompareTable();
            // One message box per status lists the affected ids joined by commas, for example "12,
            // 15". The NoCDF and AllReadyContains results are reported but not shown as errors.
            if (rst.Any(r => r.Value.Equals(Result.ResultStatus.NoCDF)))
                MessageBox.Show("Database does not contain CDF table for following results:\r\n\t" + String.Join(", ", rst.Where(r => r.Value.Equals(Result.ResultStatus.NoCDF)).Select(r => r.Key).ToList()), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            if (rst.Any(r => r.Value.Equals(Result.ResultStatus.AllReadyContains)))
                MessageBox.Show("Output already contains following results:\r\n\t" + String.Join(", ", rst.Where(r => r.Value.Equals(Result.ResultStatus.AllReadyContains)).Select(r => r.Key).ToList()), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void btAddSelectedTV_Click(object sender, EventArgs e)
        {
            Dictionary<long, Result.ResultStatus> rst = new Dictionary<long, Result.ResultStatus>();
            // With nothing selected, the method returns before the compare grid is refreshed or
            // any warning is shown.
            if (tvmsRuns.SelectedNodes.Count == 0)
                return;
            foreach (TreeNode n in tvmsRuns.SelectedNodes)
            {
                // Each selected node is walked down to its leaves, so selecting a parent adds
                // every result beneath it.
                AddResultsFromNode(n, ref rst);
            }
            PopulateCompareTable();
            if (rst.Any(r => r.Value.Equals(Result.ResultStatus.NoCDF)))
                MessageBox.Show("Database does not contain CDF table for following results:\r\n\t" + String.Join(", ", rst.Where(r => r.Value.Equals(Result.ResultStatus.NoCDF)).Select(r => r.Key).ToList()), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            if (rst.Any(r => r.Value.Equals(Result.ResultStatus.AllReadyContains)))
                MessageBox.Show("Output already contains following results:\r\n\t" + String.Join(", ", rst.Where(r => r.Value.Equals(Result.ResultStatus.AllReadyContains)).Select(r => r.Key).ToList()), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Depth-first walk. Only leaves are added, and inner nodes are just traversed.
        /// </summary>
        private void AddResultsFromNode(TreeNode node, ref Dictionary<long, Result.ResultStatus> rst)
        {
            if (node.Nodes.Count == 0)
            {
                // Leaf nodes carry the result id in Tag. The unboxing cast needs a boxed long;
                // anything else throws InvalidCastException. A leaf the selection reaches twice,
                // for example through a node and its parent, is added once.
                long resId = (long)node.Tag;
                if (!rst.ContainsKey(resId))
                    rst.Add(resId, EPFDResult.AddResult(resId));
            }
            foreach (TreeNode n in node.Nodes)
                AddResultsFromNode(n, ref rst);
        }

        /// <summary>
        /// Rebinds the compare grid to DTCompareResults and sets which columns are hidden and their
        /// display order. With no rows it returns early, leaving the grid as it was.
        /// </summary>
        private void PopulateCompareTable()
        {
            if (EPFDResult.db.Tables["DTCompareResults"].Rows.Count == 0)
                return;
            dgCompare.DataSource = EPFDResult.db.Tables["DTCompareResults"];
            dgCompare.Columns["epfd_type"].Visible = false;
            dgCompare.Columns["result_id"].Visible = true;
            dgCompare.Columns["freq_used"].Visible = false;
            dgCompare.Columns["dish_size"].Visible = false;
            dgCompare.Columns["service"].Visible = false;
            dgCompare.Columns["beamwidth"].Visible = false;
            dgCompare.Columns["gain_pattern"].Visible = false;
            dgCompare.Columns["RefBW"].Visible = false;
            dgCompare.Columns["ex_ntc_id"].Visible = false;
            dgCompare.Columns["worst_es_lat"].DefaultCellStyle.Format = "#.##";
            dgCompare.Columns["worst_es_long"].DefaultCellStyle.Format = "#.##";
            dgCompare.Columns["worst_gso_long"].DefaultCellStyle.Format = "#.##";

            // Sorting before the display indexes are set keeps results grouped by EPFD type. The
            // display order is then type, software, run, incoming and existing notice, result id,
            // run type.
            dgCompare.Sort(this.dgCompare.Columns["EPFD Type"], ListSortDirection.Ascending);

            // Switched off after binding, so the columns already generated keep the hiding and
            // order set here.
            dgCompare.AutoGenerateColumns = false;
            dgCompare.Columns["EPFD Type"].DisplayIndex = 0;
            dgCompare.Columns["sw_name"].DisplayIndex = 1;
            dgCompare.Columns["run_id"].DisplayIndex = 2;
            dgCompare.Columns["IncomingNtc"].DisplayIndex = 3;
            dgCompare.Columns["ExistingNtc"].DisplayIndex = 4;
            dgCompare.Columns["result_id"].DisplayIndex = 5;
            dgCompare.Columns["run_type"].DisplayIndex = 6;

        }

        #endregion // rundb
        #endregion

        #region plot

        /// <summary>
        /// Rebuilds the chart from the rows selected in the compare grid. It resets the axes,
        /// clears the previous curves and restarts resName and res, which the AddPlot and AddLimit
        /// calls fill.
        /// </summary>
        private void btPlot_Click(object sender, EventArgs e)
        {
            chart1.Series.Clear();
            chartAreaInit();
            EPFDResult.resName = new List<String>();
            EPFDResult.res = new List<List<GP>>();
            // -3000 is used when capping is off or the cap text is not a number. Otherwise the
            // parsed value, for example -270, is passed to every AddPlot and AddLimit call.
            float minx = -3000;
            bool bMinx = cbCap.Checked;
            if (bMinx)
            {
                if (!float.TryParse(tbCap.Text, out minx))
                {
                    MessageBox.Show("Please enter numerical value into minimum EEFD limit box.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    bMinx = false;
                    minx = -3000;
                }
            }
            List<string> BWs = new List<string>();
            foreach (DataGridViewRow r in dgCompare.SelectedRows)
            {
                // Each selected row supplies its result id and source database file. Rows are
                // taken in SelectedRows order, so the curve order follows that collection.
                EPFDResult.AddPlot(Convert.ToInt64(r.Cells["result_id"].Value), (String)r.Cells["db_filename"].Value,minx);
                if (cbLimit.Checked)
                    EPFDResult.AddLimit(Convert.ToInt64(r.Cells["result_id"].Value), (String)r.Cells["db_filename"].Value,minx);
                // RefBW is unboxed as a double and multiplied by 1000 for the kHz title. Two rows
                // with RefBW 1 and 0.5 give "1000,500 kHz", and repeated values appear once.
                string bw = ((double)r.Cells["RefBW"].Value*1000).ToString();
                if (!BWs.Contains(bw))
                    BWs.Add(bw);
            }
            String refBW = String.Join(",",BWs) + " kHz";

            // Sentinels start inverted so the first curve sets both bounds, then each curve can
            // only widen the X range.
            double minc = 3000;
            double maxc = -3000;
            foreach (List<GP> l in EPFDResult.res)
            {
                minc = Math.Min(l.Min(g => g.X), minc);
                maxc = Math.Max(l.Max(g => g.X), maxc);
            }

            // Lowers the axis minimum to a multiple of 10. For minc = -253.4 the remainder is
            // -3.4, its absolute value 3.4, v = 6.6, and the minimum becomes -260.
            double v = Math.Abs(minc % 10);
            if (v > 0)
                v = 10 - v;
            chart1.ChartAreas[0].AxisX.Minimum = minc - v;
            chart1.ChartAreas[0].AxisX.Maximum = maxc;
            chart1.ChartAreas[0].AxisY.TitleFont = chart1.ChartAreas[0].AxisX.TitleFont = new System.Drawing.Font("Arial", 14F, FontStyle.Bold, GraphicsUnit.Pixel);
            chart1.ChartAreas[0].AxisX.Title = "EPFD, dBW/m^2/" + refBW;
            chart1.ChartAreas[0].AxisY.Title = "Percentage of time EPFD level is exceeded (%)";
            this.Refresh();

            // Saved as the full-view bounds that ChartFullView restores on right-click. They are
            // read after Refresh so the chart has applied the new limits.
            cminx = chart1.ChartAreas[0].AxisX.Minimum;
            cmaxx = chart1.ChartAreas[0].AxisX.Maximum;
            cminy = chart1.ChartAreas[0].AxisY.Minimum;
            cmaxy = chart1.ChartAreas[0].AxisY.Maximum;

            // The difference table is built only when exactly two names were collected. Any other
            // count leaves dgView empty.
            if (EPFDResult.resName.Count != 2)
            {
                dgView.DataSource = null;
                return;
            }
            dgView.DataSource = null;
            // Must run before the columns are added, because the columns are added to dbview's
            // DTView table.
            EPFDResult.CreateDataView();
            string col1Name="EPFD1",col2Name="EPFD2",colDiffName="EPFD1-EPFD2";
            // With the limit option the second curve is treated as the limit, so the columns are
            // named EPFD, Limit and Margin. dgView_RowPrePaint looks for the Margin name to colour
            // rows.
            if(cbLimit.Checked){
                col1Name="EPFD";
                col2Name="Limit";
                colDiffName="Margin";
            }

            // Column order matters. Index 3 is the difference column that dgView_RowPrePaint reads
            // by position.
            EPFDResult.dbview.Tables["DTView"].Columns.AddRange(new DataColumn[] { new DataColumn("perc", typeof(double)), new DataColumn(col1Name, typeof(double)), new DataColumn(col2Name, typeof(double)), new DataColumn(colDiffName, typeof(double)) });
            EPFDResult.PopulateDiffGridview();


            dgView.DataSource = EPFDResult.dbview.Tables["DTView"];

            dgView.Columns["perc"].DefaultCellStyle.Format = "0.###";
            dgView.Columns[col1Name].DefaultCellStyle.Format = "0.###";
            dgView.Columns[col2Name].DefaultCellStyle.Format = "0.###";
            dgView.Columns[colDiffName].DefaultCellStyle.Format = "0.###";

        }
        #endregion

        #region utilities
        /// <summary>
        /// Resets the data tables and unbinds every view, so no grid is left on a table that
        /// CreateDataTables replaced. The saved zoom bounds are not reset, but ChartFullView does
        /// nothing once the series are cleared.
        /// </summary>
        private void btClear_Click(object sender, EventArgs e)
        {
            EPFDResult.CreateDataTables();
            tbResultsDB.Text = "";
            tvmsRuns.Nodes.Clear();
            dgResults.DataSource = null;
            dgRuns.DataSource = null;
            dgCompare.DataSource = null;
            dgView.DataSource = null;
            chart1.Series.Clear();
        }

        private void btCopyPlot_Click(object sender, EventArgs e)
        {
            // The chart is saved as a BMP to memory and read back as a Bitmap. The nested usings
            // dispose the bitmap before the stream it was read from.
            using (MemoryStream memStream = new MemoryStream())
            {
                chart1.SaveImage(memStream, ChartImageFormat.Bmp);
                using (Bitmap bmp = new Bitmap(memStream))
                    Clipboard.SetImage(bmp);
            }
        }
        /// <summary>
        /// True from a chart mouse press until its release. MyMouseMove uses it to tell dragging
        /// from hovering.
        /// </summary>
        Boolean bHaveMouse;
        /// <summary>
        /// Set once the pointer moves while pressed, and cleared again in MyMouseUp.
        /// </summary>
        Boolean bRect = false;
        // Remember the point where we had a MouseDown event.
        Point ptOriginal = new Point();
        /// <summary>
        /// Holds (-1,-1) when no rectangle is drawn. MyMouseMove and MyMouseUp test X == -1 to know
        /// whether there is an old frame to erase.
        /// </summary>
        Point ptLast = new Point();  // Keeps track of the last point

        /// <summary>
        /// Starts a possible drag. The rectangle is drawn only after the first move, since ptLast
        /// starts at the no-rectangle mark.
        /// </summary>
        public void MyMouseDown(object sender, MouseEventArgs e)
        {
            bHaveMouse = true;
            ptOriginal.X = e.X;
            ptOriginal.Y = e.Y;
            ptLast.X = -1;  // initially nowhere
            ptLast.Y = -1;  // initially nowhere 
        }

        // This is for when we want to drag a rectanlge (in the style of the Microsoft Paint rectangle) around
        private void MyDrawReversibleRectangle(Point p1, Point p2)
        {
            // DrawReversibleFrame inverts screen pixels, so drawing the same rectangle twice
            // restores the screen. MyMouseMove and MyMouseUp erase a frame by redrawing it with
            // the same two points.
            Rectangle rc = new Rectangle();

            Point plt = PointToScreen(chart1.Location);

            // Points arrive in chart client coordinates, and DrawReversibleFrame expects screen
            // coordinates.
            p1 = chart1.PointToScreen(p1);
            p2 = chart1.PointToScreen(p2);

            // Orders the corners so the width and height are never negative, whichever way the
            // user dragged.
            if (p1.X < p2.X)
            {
                rc.X = p1.X;
                rc.Width = p2.X - p1.X;
            }
            else
            {
                rc.X = p2.X;
                rc.Width = p1.X - p2.X;
            }

            if (p1.Y < p2.Y)
            {
                rc.Y = p1.Y;
                rc.Height = p2.Y - p1.Y;
            }
            else
            {
                rc.Y = p2.Y;
                rc.Height = p1.Y - p2.Y;
            }

            ControlPaint.DrawReversibleFrame(rc, Color.Black, FrameStyle.Dashed);
        }

        /// <summary>
        /// Full-view axis bounds saved by btPlot_Click and restored by ChartFullView.
        /// </summary>
        double cminx, cmaxx, cminy, cmaxy;
        /// <summary>
        /// Ends a drag. If a rectangle was drawn, it is erased and the axes are zoomed to it. Only
        /// the release point is clamped to the chart, and the zoom is skipped when nothing is
        /// plotted.
        /// </summary>
        public void MyMouseUp(object sender, MouseEventArgs e)
        {
            bHaveMouse = false;
            bRect = false;
            // Sort the points so that the "first" point really is the left and top one

            if (ptLast.X != -1)
            {
                Point rbpoint = new Point(e.X, e.Y);
                CheckBoundaries(ref rbpoint);
                // Erase the last rectangle 
                MyDrawReversibleRectangle(ptOriginal, ptLast);

                if (chart1.Series.Count > 0)
                {
                    double x1 = chart1.ChartAreas[0].AxisX.PixelPositionToValue(ptOriginal.X);
                    double x2 = chart1.ChartAreas[0].AxisX.PixelPositionToValue(rbpoint.X);
                    // On the logarithmic Y axis PixelPositionToValue gives the exponent, so 10 to
                    // that power is the percentage. A pixel that maps to -2.5 becomes about 0.0032
                    // %.
                    double y1 = Math.Pow(10, chart1.ChartAreas[0].AxisY.PixelPositionToValue(ptOriginal.Y));
                    double y2 = Math.Pow(10, chart1.ChartAreas[0].AxisY.PixelPositionToValue(rbpoint.Y));
                    double xmin = Math.Min(x1, x2);
                    double xmax = Math.Max(x1, x2);
                    double ymin = Math.Min(y1, y2);
                    double ymax = Math.Max(y1, y2);
                    // Widens the zoomed X range outward to the grid step, which is 1 for a span of
                    // 10 or less and 2 otherwise. For xmin = -253.4 with step 1 xmin becomes -254,
                    // and for xmax = -240.3 xmax becomes -240.
                    int xt = (xmax - xmin <= 10) ? 1 : 2;
                    xmin = Math.Floor(xmin / xt) * xt;
                    xmax = Math.Ceiling(xmax / xt) * xt;
                    // Lowers ymin to a whole power of ten so the log axis starts on a decade.
                    // 0.003 has log10 -2.52, which floors to -3, giving 0.001. ymax is left as
                    // dragged.
                    double yp = Math.Log10(ymin);
                    yp = Math.Floor(yp);
                    ymin = Math.Pow(10, yp);
                    chart1.ChartAreas[0].AxisX.Minimum = xmin;
                    chart1.ChartAreas[0].AxisX.Maximum = xmax;
                    chart1.ChartAreas[0].AxisY.Minimum = ymin;
                    chart1.ChartAreas[0].AxisY.Maximum = ymax;
                    chart1.ChartAreas[0].AxisX.MinorGrid.Interval = xt;
                }
            }

            // Resetting both points makes the next release without a drag skip the zoom.
            ptLast.X = -1;
            ptLast.Y = -1;
            ptOriginal.X = -1;
            ptOriginal.Y = -1;

        }

        /// <summary>
        /// Dragging redraws the rubber-band frame. Hovering moves the crosshair and shows a tooltip
        /// for a data point under the pointer.
        /// </summary>
        public void MyMouseMove(object sender, MouseEventArgs e)
        {
            Point curPoint = new Point(e.X, e.Y);
            // Clamped so neither the frame nor the crosshair leaves the chart.
            CheckBoundaries(ref curPoint);
            // If we have the mouse down, we're dragging a rectangle
            if (bHaveMouse)
            {
                bRect = true;
                // Erase the last rectangle, then draw the new one if the left mouse button is still down  
                if (ptLast.X != -1)
                {
                    // Erases the previous frame before drawing the new one. Skipped on the first
                    // move, when ptLast still holds -1.
                    MyDrawReversibleRectangle(ptOriginal, ptLast);
                }
                ptLast = curPoint;
                MyDrawReversibleRectangle(ptOriginal, curPoint);
            }
            else
            {

                Point formPoint = chart1.FindForm().PointToClient(chart1.Parent.PointToScreen(chart1.Location));
                // Converts the pointer to percent of the chart, then to percent of the chart area.
                // This is the scale InnerPlotPosition uses. On a 661-pixel-wide chart, X 330.5 is
                // 50 %. With an area at X 3 and width 94, that becomes (50-3)/94*100 = 50 % of the
                // area.
                PointF percentage = new PointF((float)e.X / chart1.Width * 100, (float)e.Y / chart1.Height * 100);
                PointF graphpoint = new PointF((percentage.X - chart1.ChartAreas[0].Position.X) / chart1.ChartAreas[0].Position.Width * 100,
                    (percentage.Y - chart1.ChartAreas[0].Position.Y) / chart1.ChartAreas[0].Position.Height * 100);

                if (
                  (graphpoint.X < chart1.ChartAreas[0].InnerPlotPosition.X) ||
                    (graphpoint.X > chart1.ChartAreas[0].InnerPlotPosition.Right) ||
                    (graphpoint.Y < chart1.ChartAreas[0].InnerPlotPosition.Y) ||
                    (graphpoint.Y > chart1.ChartAreas[0].InnerPlotPosition.Bottom))
                {
                    // Width 0 hides the crosshair lines while the pointer is outside the inner
                    // plot.
                    chart1.ChartAreas[0].CursorX.LineWidth = 0;
                    chart1.ChartAreas[0].CursorY.LineWidth = 0;
                }
                else
                {
                    chart1.ChartAreas[0].CursorX.LineWidth = 1;
                    chart1.ChartAreas[0].CursorY.LineWidth = 1;

                    chart1.ChartAreas[0].CursorX.SetCursorPixelPosition(curPoint, true);
                    chart1.ChartAreas[0].CursorY.SetCursorPixelPosition(curPoint, true);
                }
                Point mousePoint = e.Location;
                // Skips the hit test when the pointer has not moved, so the open tooltip is not
                // removed and shown again.
                if (prevPosition.HasValue && mousePoint == prevPosition.Value)
                    return;

                tooltip.RemoveAll();
                prevPosition = mousePoint;
                var results = chart1.HitTest(mousePoint.X, mousePoint.Y, false,
                                             ChartElementType.DataPoint);
                foreach (var result in results)
                {
                    if (result.ChartElementType == ChartElementType.DataPoint)
                    {
                        var prop = result.Object as DataPoint;
                        if (prop != null)
                        {
                            var pointXPixel = result.ChartArea.AxisX.ValueToPixelPosition(prop.XValue);
                            var pointYPixel = result.ChartArea.AxisY.ValueToPixelPosition(prop.YValues[0]);

                            // check if the cursor is really close to the point (2 pixels around)
                            if (Math.Abs(mousePoint.X - pointXPixel) < 2 &&
                                Math.Abs(mousePoint.Y - pointYPixel) < 2)
                            {
                                tooltip.Show("" + result.Series.Name + "\r\nEPFD=" + prop.XValue + ", %=" + prop.YValues[0], this.chart1,
                                             mousePoint.X, mousePoint.Y - 15);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clamps a chart-client point to the chart. For a 661-pixel-wide chart, X 700 becomes 660
        /// and X -5 becomes 0. X exactly 661 is kept because the test uses &gt;.
        /// </summary>
        void CheckBoundaries(ref Point pt)
        {
            if (pt.X > chart1.Width)
                pt.X = chart1.Width - 1;
            if (pt.Y > chart1.Height)
                pt.Y = chart1.Height - 1;
            if (pt.X < 0)
                pt.X = 0;
            if (pt.Y < 0)
                pt.Y = 0;
        }

        /// <summary>
        /// These form-level handlers share the drag state with the chart handlers wired in the
        /// constructor. They get the mouse position in chart coordinates, as the chart handlers do.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Subscribe to the MouseDown event (capture the first mouse down pressed)
            this.MouseDown += (s, me) => MyMouseDown(s, ToChart(me));

            // Subscribe to the MouseUp event (erase the rectangle)
            this.MouseUp += (s, me) => MyMouseUp(s, ToChart(me));

            // Subscribe to the mouse move event
            this.MouseMove += (s, me) => MyMouseMove(s, ToChart(me));

            // Cleared so the first move before any press is treated as hovering.
            bHaveMouse = false;
        }

        // A mouse event on the form, with its position converted to chart coordinates.
        MouseEventArgs ToChart(MouseEventArgs e)
        {
            // Goes from form client to screen to chart client, so the shared handlers always get
            // chart coordinates.
            Point p = chart1.PointToClient(PointToScreen(e.Location));
            return new MouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta);
        }

        /// <summary>
        /// A right click restores the full view. A left click after a drag returns early, so it
        /// adds no action of its own.
        /// </summary>
        private void chart1_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left) {
                if (bRect)
                    return;
            }
            
            if (e.Button == MouseButtons.Right)
                ChartFullView();
            
        }

        /// <summary>
        /// Restores the bounds saved by the last plot and the minor X grid step of 2 that
        /// chartAreaInit sets. It does nothing when no series is plotted.
        /// </summary>
        private void ChartFullView()
        {
            if (chart1.Series.Count == 0)
                return;
            chart1.ChartAreas[0].AxisX.Minimum = cminx;
            chart1.ChartAreas[0].AxisX.Maximum = cmaxx;
            chart1.ChartAreas[0].AxisY.Minimum = cminy;
            chart1.ChartAreas[0].AxisY.Maximum = cmaxy;
            chart1.ChartAreas[0].AxisX.MinorGrid.Interval = 2;
            chart1.Update();

        }

        /// <summary>
        /// Colours rows with a positive Margin red with white text. It applies only when the fourth
        /// column is the Margin column built in limit mode. The cell is unboxed as a double.
        /// </summary>
        private void dgView_RowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e)
        {
            if (dgView.Columns.Count < 4)
                return;
            if (dgView.Columns[3].Name != "Margin")
                return;
            double v = (double)dgView.Rows[e.RowIndex].Cells[3].Value;
						
            // Only positive margins change the row style. Rows with zero or negative margins keep
            // the grid's default colours.
            if (v > 0)
            {
                dgView.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.Red;
                dgView.Rows[e.RowIndex].DefaultCellStyle.ForeColor = Color.White;
            }
        }
        #endregion

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Switches between the two ways of picking results. The tree and its button occupy the
        /// same spots as the run grid and the grid add button, so exactly one set is visible.
        /// </summary>
        private void cbTreeView_CheckedChanged(object sender, EventArgs e)
        {
            dgRuns.Visible = !cbTreeView.Checked;
            dgResults.Visible = !cbTreeView.Checked;
            btAddSelected.Visible = !cbTreeView.Checked;
            label2.Visible = !cbTreeView.Checked;
            label3.Visible = !cbTreeView.Checked;

            btAddSelectedTV.Visible = cbTreeView.Checked;
            tvmsRuns.Visible = cbTreeView.Checked;
            label5.Visible = cbTreeView.Checked;
        }

        /// <summary>
        /// Shared by every hover in MyMouseMove, which clears it before each new hit test.
        /// </summary>
        ToolTip tooltip = new ToolTip();
        /// <summary>
        /// Last hover position. It is null until the first hover and lets MyMouseMove skip repeated
        /// events at the same point.
        /// </summary>
        private Point? prevPosition = null;

        /// <summary>
        /// Double-clicking a legend entry recolours its series, and double-clicking a gridline
        /// recolours that axis's major and minor grid. The first matching hit is handled and the
        /// loop stops, whether or not a colour was chosen.
        /// </summary>
        private void chart1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            var mousePoint = e.Location;
            var results = chart1.HitTest(mousePoint.X, mousePoint.Y, false,
                                         ChartElementType.LegendItem, ChartElementType.Gridlines);
            foreach (var result in results)
            {
                if (result.ChartElementType == ChartElementType.LegendItem)
                {
                    if(colorDialog1.ShowDialog()==DialogResult.OK){
                        result.Series.Color = colorDialog1.Color ;
                    }
                    break;
                }
                else if (result.ChartElementType == ChartElementType.Gridlines)
                {
                    if(colorDialog1.ShowDialog()==DialogResult.OK){
                        result.Axis.MajorGrid.LineColor = colorDialog1.Color;
                        result.Axis.MinorGrid.LineColor=colorDialog1.Color;
                    }
                    break;
                }
             }
        }

        private void cbShowLegend_CheckedChanged(object sender, EventArgs e)
        {
            // Legends[0] is the single legend chartAreaInit adds, so this works after every plot
            // rebuild. Each rebuild adds a new legend, whose Enabled value is not set from the
            // checkbox.
            chart1.Legends[0].Enabled = cbShowLegend.Checked;
        }
    }
}

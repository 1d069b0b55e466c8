namespace EPFDResultsView
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabInput = new System.Windows.Forms.TabPage();
            this.dgResults = new EPFDResultsView.DBDataGridView();
            this.dgRuns = new EPFDResultsView.DBDataGridView();
            this.cbTreeView = new System.Windows.Forms.CheckBox();
            this.tvmsRuns = new MultiSelectTreeview.MultiSelectTreeview();
            this.btClear = new System.Windows.Forms.Button();
            this.btAddSelectedTV = new System.Windows.Forms.Button();
            this.btAddSelected = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.btInputDB = new System.Windows.Forms.Button();
            this.tbResultsDB = new System.Windows.Forms.TextBox();
            this.tabView = new System.Windows.Forms.TabPage();
            this.cbShowLegend = new System.Windows.Forms.CheckBox();
            this.dgView = new EPFDResultsView.DBDataGridView();
            this.dgCompare = new EPFDResultsView.DBDataGridView();
            this.tbCap = new System.Windows.Forms.TextBox();
            this.cbCap = new System.Windows.Forms.CheckBox();
            this.btCopyPlot = new System.Windows.Forms.Button();
            this.cbLimit = new System.Windows.Forms.CheckBox();
            this.lbPlot = new System.Windows.Forms.Label();
            this.btPlot = new System.Windows.Forms.Button();
            this.chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.openLimitsDBDialog = new System.Windows.Forms.OpenFileDialog();
            this.colorDialog1 = new System.Windows.Forms.ColorDialog();
            this.tabControl1.SuspendLayout();
            this.tabInput.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgResults)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgRuns)).BeginInit();
            this.tabView.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgCompare)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabInput);
            this.tabControl1.Controls.Add(this.tabView);
            this.tabControl1.Location = new System.Drawing.Point(1, 2);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(1049, 684);
            this.tabControl1.TabIndex = 0;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabInput
            // 
            this.tabInput.Controls.Add(this.dgResults);
            this.tabInput.Controls.Add(this.dgRuns);
            this.tabInput.Controls.Add(this.cbTreeView);
            this.tabInput.Controls.Add(this.tvmsRuns);
            this.tabInput.Controls.Add(this.btClear);
            this.tabInput.Controls.Add(this.btAddSelectedTV);
            this.tabInput.Controls.Add(this.btAddSelected);
            this.tabInput.Controls.Add(this.label5);
            this.tabInput.Controls.Add(this.label3);
            this.tabInput.Controls.Add(this.label2);
            this.tabInput.Controls.Add(this.label1);
            this.tabInput.Controls.Add(this.btInputDB);
            this.tabInput.Controls.Add(this.tbResultsDB);
            this.tabInput.Location = new System.Drawing.Point(4, 22);
            this.tabInput.Name = "tabInput";
            this.tabInput.Padding = new System.Windows.Forms.Padding(3);
            this.tabInput.Size = new System.Drawing.Size(1041, 658);
            this.tabInput.TabIndex = 0;
            this.tabInput.Text = "Select input results";
            this.tabInput.UseVisualStyleBackColor = true;
            // 
            // dgResults
            // 
            this.dgResults.AllowUserToAddRows = false;
            this.dgResults.AllowUserToDeleteRows = false;
            this.dgResults.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dgResults.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgResults.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dgResults.Location = new System.Drawing.Point(20, 306);
            this.dgResults.Name = "dgResults";
            this.dgResults.RowHeadersWidth = 51;
            this.dgResults.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgResults.Size = new System.Drawing.Size(999, 302);
            this.dgResults.TabIndex = 15;
            this.dgResults.Visible = false;
            // 
            // dgRuns
            // 
            this.dgRuns.AllowUserToAddRows = false;
            this.dgRuns.AllowUserToDeleteRows = false;
            this.dgRuns.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dgRuns.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgRuns.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dgRuns.Location = new System.Drawing.Point(20, 51);
            this.dgRuns.Name = "dgRuns";
            this.dgRuns.RowHeadersWidth = 51;
            this.dgRuns.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgRuns.Size = new System.Drawing.Size(999, 227);
            this.dgRuns.TabIndex = 14;
            this.dgRuns.Visible = false;
            this.dgRuns.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgRuns_CellClick);
            this.dgRuns.CellContentDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgRuns_CellContentDoubleClick);
            // 
            // cbTreeView
            // 
            this.cbTreeView.AutoSize = true;
            this.cbTreeView.Checked = true;
            this.cbTreeView.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbTreeView.Location = new System.Drawing.Point(20, 620);
            this.cbTreeView.Name = "cbTreeView";
            this.cbTreeView.Size = new System.Drawing.Size(83, 19);
            this.cbTreeView.TabIndex = 13;
            this.cbTreeView.Text = "Tree View";
            this.cbTreeView.UseVisualStyleBackColor = true;
            this.cbTreeView.CheckedChanged += new System.EventHandler(this.cbTreeView_CheckedChanged);
            // 
            // tvmsRuns
            // 
            this.tvmsRuns.Location = new System.Drawing.Point(20, 51);
            this.tvmsRuns.Name = "tvmsRuns";
            this.tvmsRuns.SelectedNodes = ((System.Collections.Generic.List<System.Windows.Forms.TreeNode>)(resources.GetObject("tvmsRuns.SelectedNodes")));
            this.tvmsRuns.Size = new System.Drawing.Size(999, 557);
            this.tvmsRuns.TabIndex = 12;
            // 
            // btClear
            // 
            this.btClear.Location = new System.Drawing.Point(772, 9);
            this.btClear.Name = "btClear";
            this.btClear.Size = new System.Drawing.Size(104, 23);
            this.btClear.TabIndex = 8;
            this.btClear.Text = "Clear All Added";
            this.btClear.UseVisualStyleBackColor = true;
            this.btClear.Click += new System.EventHandler(this.btClear_Click);
            // 
            // btAddSelectedTV
            // 
            this.btAddSelectedTV.Location = new System.Drawing.Point(829, 616);
            this.btAddSelectedTV.Name = "btAddSelectedTV";
            this.btAddSelectedTV.Size = new System.Drawing.Size(190, 23);
            this.btAddSelectedTV.TabIndex = 7;
            this.btAddSelectedTV.Text = "Add Selected results";
            this.btAddSelectedTV.UseVisualStyleBackColor = true;
            this.btAddSelectedTV.Click += new System.EventHandler(this.btAddSelectedTV_Click);
            // 
            // btAddSelected
            // 
            this.btAddSelected.Location = new System.Drawing.Point(829, 616);
            this.btAddSelected.Name = "btAddSelected";
            this.btAddSelected.Size = new System.Drawing.Size(190, 23);
            this.btAddSelected.TabIndex = 7;
            this.btAddSelected.Text = "Add Selected results";
            this.btAddSelected.UseVisualStyleBackColor = true;
            this.btAddSelected.Visible = false;
            this.btAddSelected.Click += new System.EventHandler(this.btAddSelected_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(16, 35);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(372, 15);
            this.label5.TabIndex = 5;
            this.label5.Text = "Select Result to Display (use 'Ctrl'/'Shift' to make multiple selection)";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(20, 290);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(349, 15);
            this.label3.TabIndex = 5;
            this.label3.Text = "Select Result to Display (press 'Ctrl' to make multiple selection)";
            this.label3.Visible = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(16, 35);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(77, 15);
            this.label2.TabIndex = 4;
            this.label2.Text = "Select run ID";
            this.label2.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(257, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(134, 15);
            this.label1.TabIndex = 3;
            this.label1.Text = "Select results database";
            // 
            // btInputDB
            // 
            this.btInputDB.ForeColor = System.Drawing.SystemColors.Control;
            this.btInputDB.Image = global::EPFDResultsView.Properties.Resources.AddTableHS1;
            this.btInputDB.ImageAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btInputDB.Location = new System.Drawing.Point(716, 9);
            this.btInputDB.Name = "btInputDB";
            this.btInputDB.Size = new System.Drawing.Size(50, 23);
            this.btInputDB.TabIndex = 1;
            this.btInputDB.UseVisualStyleBackColor = true;
            this.btInputDB.Click += new System.EventHandler(this.btInputDB_Click);
            // 
            // tbResultsDB
            // 
            this.tbResultsDB.Location = new System.Drawing.Point(384, 12);
            this.tbResultsDB.Name = "tbResultsDB";
            this.tbResultsDB.Size = new System.Drawing.Size(326, 20);
            this.tbResultsDB.TabIndex = 0;
            // 
            // tabView
            // 
            this.tabView.Controls.Add(this.cbShowLegend);
            this.tabView.Controls.Add(this.dgView);
            this.tabView.Controls.Add(this.dgCompare);
            this.tabView.Controls.Add(this.tbCap);
            this.tabView.Controls.Add(this.cbCap);
            this.tabView.Controls.Add(this.btCopyPlot);
            this.tabView.Controls.Add(this.cbLimit);
            this.tabView.Controls.Add(this.lbPlot);
            this.tabView.Controls.Add(this.btPlot);
            this.tabView.Controls.Add(this.chart1);
            this.tabView.Location = new System.Drawing.Point(4, 22);
            this.tabView.Name = "tabView";
            this.tabView.Padding = new System.Windows.Forms.Padding(3);
            this.tabView.Size = new System.Drawing.Size(1041, 658);
            this.tabView.TabIndex = 1;
            this.tabView.Text = "View results";
            this.tabView.UseVisualStyleBackColor = true;
            // 
            // cbShowLegend
            // 
            this.cbShowLegend.AutoSize = true;
            this.cbShowLegend.Checked = true;
            this.cbShowLegend.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbShowLegend.Location = new System.Drawing.Point(473, 399);
            this.cbShowLegend.Name = "cbShowLegend";
            this.cbShowLegend.Size = new System.Drawing.Size(101, 19);
            this.cbShowLegend.TabIndex = 21;
            this.cbShowLegend.Text = "Show legend";
            this.cbShowLegend.UseVisualStyleBackColor = true;
            this.cbShowLegend.CheckedChanged += new System.EventHandler(this.cbShowLegend_CheckedChanged);
            // 
            // dgView
            // 
            this.dgView.AllowUserToAddRows = false;
            this.dgView.AllowUserToDeleteRows = false;
            this.dgView.AllowUserToResizeColumns = false;
            this.dgView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dgView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dgView.Location = new System.Drawing.Point(667, 3);
            this.dgView.Name = "dgView";
            this.dgView.RowHeadersWidth = 51;
            this.dgView.Size = new System.Drawing.Size(371, 391);
            this.dgView.TabIndex = 20;
            this.dgView.RowPrePaint += new System.Windows.Forms.DataGridViewRowPrePaintEventHandler(this.dgView_RowPrePaint);
            // 
            // dgCompare
            // 
            this.dgCompare.AllowUserToAddRows = false;
            this.dgCompare.AllowUserToDeleteRows = false;
            this.dgCompare.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dgCompare.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgCompare.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dgCompare.Location = new System.Drawing.Point(3, 445);
            this.dgCompare.Name = "dgCompare";
            this.dgCompare.RowHeadersWidth = 51;
            this.dgCompare.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgCompare.Size = new System.Drawing.Size(1035, 177);
            this.dgCompare.TabIndex = 19;
            // 
            // tbCap
            // 
            this.tbCap.Location = new System.Drawing.Point(318, 399);
            this.tbCap.Name = "tbCap";
            this.tbCap.Size = new System.Drawing.Size(42, 20);
            this.tbCap.TabIndex = 12;
            this.tbCap.Text = "-270";
            // 
            // cbCap
            // 
            this.cbCap.AutoSize = true;
            this.cbCap.Location = new System.Drawing.Point(220, 399);
            this.cbCap.Name = "cbCap";
            this.cbCap.Size = new System.Drawing.Size(120, 19);
            this.cbCap.TabIndex = 9;
            this.cbCap.Text = "Cap minimum at";
            this.cbCap.UseVisualStyleBackColor = true;
            // 
            // btCopyPlot
            // 
            this.btCopyPlot.Location = new System.Drawing.Point(908, 408);
            this.btCopyPlot.Name = "btCopyPlot";
            this.btCopyPlot.Size = new System.Drawing.Size(125, 23);
            this.btCopyPlot.TabIndex = 8;
            this.btCopyPlot.Text = "Copy Plot to Clipboard";
            this.btCopyPlot.UseVisualStyleBackColor = true;
            this.btCopyPlot.Click += new System.EventHandler(this.btCopyPlot_Click);
            // 
            // cbLimit
            // 
            this.cbLimit.AutoSize = true;
            this.cbLimit.Location = new System.Drawing.Point(6, 400);
            this.cbLimit.Name = "cbLimit";
            this.cbLimit.Size = new System.Drawing.Size(230, 19);
            this.cbLimit.TabIndex = 7;
            this.cbLimit.Text = "Plot also limit (extracted from results)";
            this.cbLimit.UseVisualStyleBackColor = true;
            // 
            // lbPlot
            // 
            this.lbPlot.AutoSize = true;
            this.lbPlot.Location = new System.Drawing.Point(0, 424);
            this.lbPlot.Name = "lbPlot";
            this.lbPlot.Size = new System.Drawing.Size(548, 15);
            this.lbPlot.TabIndex = 6;
            this.lbPlot.Text = "Select Results to Display (press 'Ctrl' to make multiple selection of results produced by two software)";
            // 
            // btPlot
            // 
            this.btPlot.Location = new System.Drawing.Point(3, 628);
            this.btPlot.Name = "btPlot";
            this.btPlot.Size = new System.Drawing.Size(162, 23);
            this.btPlot.TabIndex = 3;
            this.btPlot.Text = "Plot Selected Results";
            this.btPlot.UseVisualStyleBackColor = true;
            this.btPlot.Click += new System.EventHandler(this.btPlot_Click);
            // 
            // chart1
            // 
            this.chart1.Location = new System.Drawing.Point(0, 0);
            this.chart1.Name = "chart1";
            this.chart1.Palette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.Chocolate;
            this.chart1.Size = new System.Drawing.Size(661, 391);
            this.chart1.TabIndex = 2;
            this.chart1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.chart1_MouseDoubleClick);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.Filter = "MS Access Database|*.mdb";
            // 
            // openLimitsDBDialog
            // 
            this.openLimitsDBDialog.Filter = "MS Access Database|*.mdb";
            this.openLimitsDBDialog.InitialDirectory = "c:\\BR_SOFT\\EPFD\\";
            this.openLimitsDBDialog.Title = "Limits Database was not provided. Please locate limits database to use";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1050, 693);
            this.Controls.Add(this.tabControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(1030, 720);
            this.Name = "Form1";
            this.Text = "EPFD Results View";
            this.tabControl1.ResumeLayout(false);
            this.tabInput.ResumeLayout(false);
            this.tabInput.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgResults)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgRuns)).EndInit();
            this.tabView.ResumeLayout(false);
            this.tabView.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgCompare)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabInput;
        private System.Windows.Forms.TabPage tabView;
        private System.Windows.Forms.Button btInputDB;
        private System.Windows.Forms.TextBox tbResultsDB;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Button btAddSelected;
        public System.Windows.Forms.DataVisualization.Charting.Chart chart1;
        private System.Windows.Forms.Button btPlot;
        private System.Windows.Forms.Button btClear;
        private System.Windows.Forms.Label lbPlot;
        private System.Windows.Forms.CheckBox cbLimit;
        private System.Windows.Forms.Button btCopyPlot;
        private System.Windows.Forms.CheckBox cbCap;
        private System.Windows.Forms.TextBox tbCap;
        public MultiSelectTreeview.MultiSelectTreeview tvmsRuns;
        private System.Windows.Forms.Button btAddSelectedTV;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.CheckBox cbTreeView;
        private DBDataGridView dgCompare;
        private DBDataGridView dgView;
        private DBDataGridView dgResults;
        private DBDataGridView dgRuns;
        private System.Windows.Forms.OpenFileDialog openLimitsDBDialog;
        private System.Windows.Forms.ColorDialog colorDialog1;
        private System.Windows.Forms.CheckBox cbShowLegend;
    }
}

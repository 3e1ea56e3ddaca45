namespace ixdeVex
{
    partial class ixdeVex
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ixdeVex));
            this._statusStrip = new System.Windows.Forms.StatusStrip();
            this._serialLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this._statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this._statusProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this._statusFiller = new System.Windows.Forms.ToolStripStatusLabel();
            this._statusVersionLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this._menuStrip = new System.Windows.Forms.MenuStrip();
            this._fileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.importToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._selectDeviceMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._helpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._statusSeparator = new System.Windows.Forms.Panel();
            this._tabControl = new System.Windows.Forms.TabControl();
            this._settingsTab = new System.Windows.Forms.TabPage();
            this._readyLedCb = new System.Windows.Forms.CheckBox();
            this._separator = new System.Windows.Forms.Panel();
            this._storeButton = new System.Windows.Forms.Button();
            this._setName = new System.Windows.Forms.TextBox();
            this._deviceNameLabel = new System.Windows.Forms.Label();
            this._keysDataGrid = new System.Windows.Forms.DataGridView();
            this._colId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._colName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._colKey = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._benchmarkTab = new System.Windows.Forms.TabPage();
            this._buttonSymButton = new System.Windows.Forms.Button();
            this._benchmarkAbortButton = new System.Windows.Forms.Button();
            this._selectBenchLogLocation = new System.Windows.Forms.Button();
            this._benchmarkLogLocation = new System.Windows.Forms.TextBox();
            this._repetitionsLabel = new System.Windows.Forms.Label();
            this._benchmarkLogToFile = new System.Windows.Forms.CheckBox();
            this._benchmarkRepetitions = new System.Windows.Forms.NumericUpDown();
            this._benchmarkClearButton = new System.Windows.Forms.Button();
            this._benchLog = new System.Windows.Forms.ListBox();
            this._pingButton = new System.Windows.Forms.Button();
            this._sensorTab = new System.Windows.Forms.TabPage();
            this._logo = new System.Windows.Forms.PictureBox();
            this._statusStrip.SuspendLayout();
            this._menuStrip.SuspendLayout();
            this._tabControl.SuspendLayout();
            this._settingsTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._keysDataGrid)).BeginInit();
            this._benchmarkTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._benchmarkRepetitions)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._logo)).BeginInit();
            this.SuspendLayout();
            // 
            // _statusStrip
            // 
            this._statusStrip.BackColor = System.Drawing.Color.White;
            this._statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._serialLabel,
            this._statusLabel,
            this._statusProgressBar,
            this._statusFiller,
            this._statusVersionLabel});
            this._statusStrip.Location = new System.Drawing.Point(0, 538);
            this._statusStrip.Name = "_statusStrip";
            this._statusStrip.Size = new System.Drawing.Size(750, 24);
            this._statusStrip.SizingGrip = false;
            this._statusStrip.TabIndex = 15;
            this._statusStrip.Text = "_statusStrip";
            // 
            // _serialLabel
            // 
            this._serialLabel.Enabled = false;
            this._serialLabel.Name = "_serialLabel";
            this._serialLabel.Size = new System.Drawing.Size(10, 19);
            this._serialLabel.Text = " ";
            // 
            // _statusLabel
            // 
            this._statusLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this._statusLabel.Name = "_statusLabel";
            this._statusLabel.Size = new System.Drawing.Size(92, 19);
            this._statusLabel.Text = "Not Connected";
            this._statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _statusProgressBar
            // 
            this._statusProgressBar.MarqueeAnimationSpeed = 0;
            this._statusProgressBar.Name = "_statusProgressBar";
            this._statusProgressBar.Size = new System.Drawing.Size(100, 18);
            this._statusProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this._statusProgressBar.Value = 50;
            this._statusProgressBar.Visible = false;
            // 
            // _statusFiller
            // 
            this._statusFiller.Name = "_statusFiller";
            this._statusFiller.Size = new System.Drawing.Size(492, 19);
            this._statusFiller.Spring = true;
            // 
            // _statusVersionLabel
            // 
            this._statusVersionLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this._statusVersionLabel.Name = "_statusVersionLabel";
            this._statusVersionLabel.Size = new System.Drawing.Size(141, 19);
            this._statusVersionLabel.Text = "Device version: xx.yy.zzzz";
            // 
            // _menuStrip
            // 
            this._menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._fileMenuItem,
            this._selectDeviceMenuItem,
            this._helpMenuItem});
            this._menuStrip.Location = new System.Drawing.Point(0, 0);
            this._menuStrip.Name = "_menuStrip";
            this._menuStrip.Size = new System.Drawing.Size(750, 24);
            this._menuStrip.TabIndex = 16;
            // 
            // _fileMenuItem
            // 
            this._fileMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.importToolStripMenuItem,
            this.exportToolStripMenuItem,
            this.closeToolStripMenuItem});
            this._fileMenuItem.Name = "_fileMenuItem";
            this._fileMenuItem.Size = new System.Drawing.Size(37, 20);
            this._fileMenuItem.Text = "File";
            // 
            // importToolStripMenuItem
            // 
            this.importToolStripMenuItem.Name = "importToolStripMenuItem";
            this.importToolStripMenuItem.Size = new System.Drawing.Size(110, 22);
            this.importToolStripMenuItem.Text = "Import";
            this.importToolStripMenuItem.Visible = false;
            // 
            // exportToolStripMenuItem
            // 
            this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            this.exportToolStripMenuItem.Size = new System.Drawing.Size(110, 22);
            this.exportToolStripMenuItem.Text = "Export";
            this.exportToolStripMenuItem.Visible = false;
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(110, 22);
            this.closeToolStripMenuItem.Text = "Close";
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.__OnMenuClick_Close);
            // 
            // _selectDeviceMenuItem
            // 
            this._selectDeviceMenuItem.Name = "_selectDeviceMenuItem";
            this._selectDeviceMenuItem.Size = new System.Drawing.Size(87, 20);
            this._selectDeviceMenuItem.Text = "Select device";
            // 
            // _helpMenuItem
            // 
            this._helpMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
            this._helpMenuItem.Name = "_helpMenuItem";
            this._helpMenuItem.Size = new System.Drawing.Size(44, 20);
            this._helpMenuItem.Text = "Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.__OnMenuClick_About);
            // 
            // _statusSeparator
            // 
            this._statusSeparator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._statusSeparator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(84)))), ((int)(((byte)(173)))), ((int)(((byte)(59)))));
            this._statusSeparator.Location = new System.Drawing.Point(0, 535);
            this._statusSeparator.Name = "_statusSeparator";
            this._statusSeparator.Size = new System.Drawing.Size(751, 2);
            this._statusSeparator.TabIndex = 24;
            // 
            // _tabControl
            // 
            this._tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._tabControl.Controls.Add(this._settingsTab);
            this._tabControl.Controls.Add(this._benchmarkTab);
            this._tabControl.Controls.Add(this._sensorTab);
            this._tabControl.Location = new System.Drawing.Point(12, 103);
            this._tabControl.Name = "_tabControl";
            this._tabControl.SelectedIndex = 0;
            this._tabControl.Size = new System.Drawing.Size(726, 426);
            this._tabControl.TabIndex = 26;
            // 
            // _settingsTab
            // 
            this._settingsTab.Controls.Add(this._readyLedCb);
            this._settingsTab.Controls.Add(this._separator);
            this._settingsTab.Controls.Add(this._storeButton);
            this._settingsTab.Controls.Add(this._setName);
            this._settingsTab.Controls.Add(this._deviceNameLabel);
            this._settingsTab.Controls.Add(this._keysDataGrid);
            this._settingsTab.Location = new System.Drawing.Point(4, 22);
            this._settingsTab.Name = "_settingsTab";
            this._settingsTab.Padding = new System.Windows.Forms.Padding(3);
            this._settingsTab.Size = new System.Drawing.Size(718, 400);
            this._settingsTab.TabIndex = 0;
            this._settingsTab.Text = "Settings";
            this._settingsTab.UseVisualStyleBackColor = true;
            // 
            // _readyLedCb
            // 
            this._readyLedCb.AutoSize = true;
            this._readyLedCb.Location = new System.Drawing.Point(212, 13);
            this._readyLedCb.Name = "_readyLedCb";
            this._readyLedCb.Size = new System.Drawing.Size(123, 17);
            this._readyLedCb.TabIndex = 29;
            this._readyLedCb.Text = "Ready LED disabled";
            this._readyLedCb.UseVisualStyleBackColor = true;
            this._readyLedCb.CheckedChanged += new System.EventHandler(this.__OnReadyFlagChanged);
            // 
            // _separator
            // 
            this._separator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._separator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(84)))), ((int)(((byte)(173)))), ((int)(((byte)(59)))));
            this._separator.Location = new System.Drawing.Point(7, 37);
            this._separator.Name = "_separator";
            this._separator.Size = new System.Drawing.Size(704, 2);
            this._separator.TabIndex = 28;
            // 
            // _storeButton
            // 
            this._storeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._storeButton.Image = ((System.Drawing.Image)(resources.GetObject("_storeButton.Image")));
            this._storeButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._storeButton.Location = new System.Drawing.Point(587, 359);
            this._storeButton.Name = "_storeButton";
            this._storeButton.Size = new System.Drawing.Size(125, 28);
            this._storeButton.TabIndex = 27;
            this._storeButton.Text = "Store configuration";
            this._storeButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this._storeButton.UseVisualStyleBackColor = true;
            this._storeButton.Click += new System.EventHandler(this.__OnStoreConfig_Click);
            // 
            // _setName
            // 
            this._setName.Location = new System.Drawing.Point(82, 11);
            this._setName.MaxLength = 16;
            this._setName.Name = "_setName";
            this._setName.Size = new System.Drawing.Size(100, 20);
            this._setName.TabIndex = 26;
            this._setName.Text = "rennovo-RBB";
            // 
            // _deviceNameLabel
            // 
            this._deviceNameLabel.AutoSize = true;
            this._deviceNameLabel.Location = new System.Drawing.Point(10, 14);
            this._deviceNameLabel.Name = "_deviceNameLabel";
            this._deviceNameLabel.Size = new System.Drawing.Size(70, 13);
            this._deviceNameLabel.TabIndex = 25;
            this._deviceNameLabel.Text = "Device name";
            // 
            // _keysDataGrid
            // 
            this._keysDataGrid.AllowUserToAddRows = false;
            this._keysDataGrid.AllowUserToDeleteRows = false;
            this._keysDataGrid.AllowUserToResizeColumns = false;
            this._keysDataGrid.AllowUserToResizeRows = false;
            this._keysDataGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._keysDataGrid.BackgroundColor = System.Drawing.Color.White;
            this._keysDataGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._keysDataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._keysDataGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this._colId,
            this._colName,
            this._colKey});
            this._keysDataGrid.Location = new System.Drawing.Point(6, 42);
            this._keysDataGrid.Name = "_keysDataGrid";
            this._keysDataGrid.RowHeadersVisible = false;
            this._keysDataGrid.Size = new System.Drawing.Size(706, 311);
            this._keysDataGrid.TabIndex = 24;
            this._keysDataGrid.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.__OnCellClick);
            // 
            // _colId
            // 
            this._colId.HeaderText = "Id";
            this._colId.Name = "_colId";
            this._colId.ReadOnly = true;
            this._colId.Visible = false;
            // 
            // _colName
            // 
            this._colName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this._colName.HeaderText = "Key Name";
            this._colName.MinimumWidth = 100;
            this._colName.Name = "_colName";
            this._colName.ReadOnly = true;
            this._colName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // _colKey
            // 
            this._colKey.HeaderText = "Character";
            this._colKey.MaxInputLength = 1;
            this._colKey.MinimumWidth = 60;
            this._colKey.Name = "_colKey";
            this._colKey.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this._colKey.Width = 60;
            // 
            // _benchmarkTab
            // 
            this._benchmarkTab.Controls.Add(this._buttonSymButton);
            this._benchmarkTab.Controls.Add(this._benchmarkAbortButton);
            this._benchmarkTab.Controls.Add(this._selectBenchLogLocation);
            this._benchmarkTab.Controls.Add(this._benchmarkLogLocation);
            this._benchmarkTab.Controls.Add(this._repetitionsLabel);
            this._benchmarkTab.Controls.Add(this._benchmarkLogToFile);
            this._benchmarkTab.Controls.Add(this._benchmarkRepetitions);
            this._benchmarkTab.Controls.Add(this._benchmarkClearButton);
            this._benchmarkTab.Controls.Add(this._benchLog);
            this._benchmarkTab.Controls.Add(this._pingButton);
            this._benchmarkTab.Location = new System.Drawing.Point(4, 22);
            this._benchmarkTab.Name = "_benchmarkTab";
            this._benchmarkTab.Padding = new System.Windows.Forms.Padding(3);
            this._benchmarkTab.Size = new System.Drawing.Size(718, 400);
            this._benchmarkTab.TabIndex = 1;
            this._benchmarkTab.Text = "Benchmark";
            this._benchmarkTab.UseVisualStyleBackColor = true;
            // 
            // _buttonSymButton
            // 
            this._buttonSymButton.Location = new System.Drawing.Point(49, 26);
            this._buttonSymButton.Name = "_buttonSymButton";
            this._buttonSymButton.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this._buttonSymButton.Size = new System.Drawing.Size(107, 23);
            this._buttonSymButton.TabIndex = 30;
            this._buttonSymButton.Text = "Button symulation";
            this._buttonSymButton.UseVisualStyleBackColor = true;
            this._buttonSymButton.Click += new System.EventHandler(this.__OnStartBenchmark_Click);
            // 
            // _benchmarkAbortButton
            // 
            this._benchmarkAbortButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._benchmarkAbortButton.Location = new System.Drawing.Point(622, 26);
            this._benchmarkAbortButton.Name = "_benchmarkAbortButton";
            this._benchmarkAbortButton.Size = new System.Drawing.Size(40, 23);
            this._benchmarkAbortButton.TabIndex = 29;
            this._benchmarkAbortButton.Text = "Abort";
            this._benchmarkAbortButton.UseVisualStyleBackColor = true;
            this._benchmarkAbortButton.MouseClick += new System.Windows.Forms.MouseEventHandler(this.__OnBenchmarkAbort);
            this._benchmarkAbortButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.__OnBenchmarkAbort);
            // 
            // _selectBenchLogLocation
            // 
            this._selectBenchLogLocation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._selectBenchLogLocation.Font = new System.Drawing.Font("Microsoft Sans Serif", 5.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._selectBenchLogLocation.Location = new System.Drawing.Point(588, 29);
            this._selectBenchLogLocation.Name = "_selectBenchLogLocation";
            this._selectBenchLogLocation.Size = new System.Drawing.Size(20, 17);
            this._selectBenchLogLocation.TabIndex = 7;
            this._selectBenchLogLocation.Text = "...";
            this._selectBenchLogLocation.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this._selectBenchLogLocation.UseVisualStyleBackColor = true;
            this._selectBenchLogLocation.Click += new System.EventHandler(this.__OnSelectBenchLocation_Click);
            // 
            // _benchmarkLogLocation
            // 
            this._benchmarkLogLocation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._benchmarkLogLocation.Location = new System.Drawing.Point(390, 28);
            this._benchmarkLogLocation.Name = "_benchmarkLogLocation";
            this._benchmarkLogLocation.ReadOnly = true;
            this._benchmarkLogLocation.Size = new System.Drawing.Size(189, 20);
            this._benchmarkLogLocation.TabIndex = 6;
            // 
            // _repetitionsLabel
            // 
            this._repetitionsLabel.AutoSize = true;
            this._repetitionsLabel.Location = new System.Drawing.Point(162, 32);
            this._repetitionsLabel.Name = "_repetitionsLabel";
            this._repetitionsLabel.Size = new System.Drawing.Size(60, 13);
            this._repetitionsLabel.TabIndex = 5;
            this._repetitionsLabel.Text = "Repetitions";
            // 
            // _benchmarkLogToFile
            // 
            this._benchmarkLogToFile.AutoSize = true;
            this._benchmarkLogToFile.Location = new System.Drawing.Point(305, 30);
            this._benchmarkLogToFile.Name = "_benchmarkLogToFile";
            this._benchmarkLogToFile.Size = new System.Drawing.Size(79, 17);
            this._benchmarkLogToFile.TabIndex = 4;
            this._benchmarkLogToFile.Text = "Save to file";
            this._benchmarkLogToFile.UseVisualStyleBackColor = true;
            // 
            // _benchmarkRepetitions
            // 
            this._benchmarkRepetitions.Location = new System.Drawing.Point(228, 28);
            this._benchmarkRepetitions.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this._benchmarkRepetitions.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this._benchmarkRepetitions.Name = "_benchmarkRepetitions";
            this._benchmarkRepetitions.Size = new System.Drawing.Size(68, 20);
            this._benchmarkRepetitions.TabIndex = 3;
            this._benchmarkRepetitions.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // _benchmarkClearButton
            // 
            this._benchmarkClearButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._benchmarkClearButton.Location = new System.Drawing.Point(668, 26);
            this._benchmarkClearButton.Name = "_benchmarkClearButton";
            this._benchmarkClearButton.Size = new System.Drawing.Size(44, 23);
            this._benchmarkClearButton.TabIndex = 2;
            this._benchmarkClearButton.Text = "Clear";
            this._benchmarkClearButton.UseVisualStyleBackColor = true;
            this._benchmarkClearButton.Click += new System.EventHandler(this.__OnClearBenchmarkClick);
            // 
            // _benchLog
            // 
            this._benchLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._benchLog.HorizontalScrollbar = true;
            this._benchLog.Location = new System.Drawing.Point(6, 54);
            this._benchLog.Name = "_benchLog";
            this._benchLog.Size = new System.Drawing.Size(706, 329);
            this._benchLog.TabIndex = 1;
            // 
            // _pingButton
            // 
            this._pingButton.BackColor = System.Drawing.Color.Transparent;
            this._pingButton.Location = new System.Drawing.Point(6, 26);
            this._pingButton.Name = "_pingButton";
            this._pingButton.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this._pingButton.Size = new System.Drawing.Size(37, 23);
            this._pingButton.TabIndex = 0;
            this._pingButton.Text = "Ping";
            this._pingButton.UseVisualStyleBackColor = false;
            this._pingButton.Click += new System.EventHandler(this.__OnStartBenchmark_Click);
            // 
            // _sensorTab
            // 
            this._sensorTab.Location = new System.Drawing.Point(4, 22);
            this._sensorTab.Name = "_sensorTab";
            this._sensorTab.Padding = new System.Windows.Forms.Padding(3);
            this._sensorTab.Size = new System.Drawing.Size(718, 400);
            this._sensorTab.TabIndex = 2;
            this._sensorTab.Text = "Sensor";
            this._sensorTab.UseVisualStyleBackColor = true;
            // 
            // _logo
            // 
            this._logo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._logo.Image = global::ixdeVex.Properties.Resources.logo;
            this._logo.Location = new System.Drawing.Point(482, 27);
            this._logo.Name = "_logo";
            this._logo.Size = new System.Drawing.Size(265, 72);
            this._logo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this._logo.TabIndex = 25;
            this._logo.TabStop = false;
            // 
            // ixdeVex
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(750, 562);
            this.Controls.Add(this._tabControl);
            this.Controls.Add(this._logo);
            this.Controls.Add(this._statusSeparator);
            this.Controls.Add(this._statusStrip);
            this.Controls.Add(this._menuStrip);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(670, 440);
            this.Name = "ixdeVex";
            this.Text = "rennovo-RRB Tool";
            this.Deactivate += new System.EventHandler(this.__OnMainDeactivated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.__OnMainClosing);
            this._statusStrip.ResumeLayout(false);
            this._statusStrip.PerformLayout();
            this._menuStrip.ResumeLayout(false);
            this._menuStrip.PerformLayout();
            this._tabControl.ResumeLayout(false);
            this._settingsTab.ResumeLayout(false);
            this._settingsTab.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._keysDataGrid)).EndInit();
            this._benchmarkTab.ResumeLayout(false);
            this._benchmarkTab.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._benchmarkRepetitions)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._logo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.StatusStrip _statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel _serialLabel;
        private System.Windows.Forms.MenuStrip _menuStrip;
        private System.Windows.Forms.ToolStripMenuItem _fileMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _selectDeviceMenuItem;
        private System.Windows.Forms.ToolStripMenuItem importToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportToolStripMenuItem;
        private System.Windows.Forms.Panel _statusSeparator;
        private System.Windows.Forms.ToolStripStatusLabel _statusLabel;
        private System.Windows.Forms.PictureBox _logo;
        private System.Windows.Forms.TabPage _settingsTab;
        private System.Windows.Forms.Panel _separator;
        private System.Windows.Forms.Button _storeButton;
        private System.Windows.Forms.TextBox _setName;
        private System.Windows.Forms.Label _deviceNameLabel;
        private System.Windows.Forms.DataGridView _keysDataGrid;
        private System.Windows.Forms.TabPage _benchmarkTab;
        private System.Windows.Forms.TabControl _tabControl;
        private System.Windows.Forms.TabPage _sensorTab;
        private System.Windows.Forms.DataGridViewTextBoxColumn _colId;
        private System.Windows.Forms.DataGridViewTextBoxColumn _colName;
        private System.Windows.Forms.DataGridViewTextBoxColumn _colKey;
        private System.Windows.Forms.Button _pingButton;
        private System.Windows.Forms.ListBox _benchLog;
        private System.Windows.Forms.Button _benchmarkClearButton;
        private System.Windows.Forms.Label _repetitionsLabel;
        private System.Windows.Forms.CheckBox _benchmarkLogToFile;
        private System.Windows.Forms.NumericUpDown _benchmarkRepetitions;
        private System.Windows.Forms.Button _selectBenchLogLocation;
        private System.Windows.Forms.TextBox _benchmarkLogLocation;
        private System.Windows.Forms.Button _benchmarkAbortButton;
        private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _helpMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.Button _buttonSymButton;
        private System.Windows.Forms.ToolStripProgressBar _statusProgressBar;
        private System.Windows.Forms.ToolStripStatusLabel _statusVersionLabel;
        private System.Windows.Forms.ToolStripStatusLabel _statusFiller;
        private System.Windows.Forms.CheckBox _readyLedCb;
    }
}

/*
 * Sets up attendance time-clock devices and exports their logs. Load reads the encrypted settings
 * file DataImportSetup.xml from the working directory. From it, Load fills the interval, the
 * online or offline connection fields and the device grid, and it looks up branch names through
 * Helper. btnSave writes the same layout back, so Load and btnSave must agree on attribute names
 * and on element order. The device grid is the shared state: Add and Delete edit it, Save persists
 * it, and Generate File connects to each row's IP and port through one zkemkeeper COM object.
 * Generate File then filters the gathered logs by the From Date and writes them to an XML file the
 * user picks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using zkemkeeper;
using System.Xml;
using System.Threading;
using System.Globalization;
using System.ServiceModel;
using System.Linq;

namespace DataImportSetup
{
    /// <summary>
    /// The form has two tabs. One edits the settings and the device list, and the other builds the
    /// manual import file. All work runs in event handlers on the UI thread.
    /// </summary>
    public class frmDataImportSetup : System.Windows.Forms.Form
    {

        #region "Windows Form Designer generated code "
        /// <summary>
        /// Only builds the controls. The interval items, the saved settings and the grid rows are
        /// filled later by the Load event, so the combo boxes and the grid are empty until the form
        /// is shown.
        /// </summary>
        public frmDataImportSetup()
        {
            //This call is required by the Windows Form Designer.
            InitializeComponent();
            //Add any initialization after the InitializeComponent() call

        }
        //Form overrides dispose to clean up the component list.
         protected override void Dispose(bool disposing) 
         {
	        // disposing is true when Dispose() is called directly. It is false from the finalizer,
	        // where other managed objects must not be touched.
	        if (disposing) 
            {
                // components is declared null and is not assigned in InitializeComponent, so this
                // check keeps Dispose from failing on it.
                if (components != null)
                {
    		        components.Dispose();
                }
	        }
	        // Always runs, so the form releases its own handle and child controls whichever branch
	        // was taken above.
	        base.Dispose(disposing);
        }

        private System.Windows.Forms.LinkLabel lnkLogin;
        private System.Windows.Forms.Panel pnlOffline;
        private System.Windows.Forms.TextBox txtDataBase;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox txtComputerName;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtUserId;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.CheckBox chkOffline;
        internal System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        internal System.Windows.Forms.DateTimePicker FromDateDownload;
        internal System.Windows.Forms.Label Label23;
        internal System.Windows.Forms.Button btnDownload;
        internal System.Windows.Forms.Label Label24;
        internal System.Windows.Forms.Label Label25;
        private System.Windows.Forms.GroupBox groupBox1;
        /// <summary>
        /// These statics are assigned in Load, so they stay null until a form has loaded. After
        /// that they point to the controls of the most recently loaded instance.
        /// </summary>
        public static System.Windows.Forms.TabPage _tabPage1;
        public static System.Windows.Forms.TabControl _tabControl1;
        private System.Windows.Forms.GroupBox gbIPAddressSettings;
        private System.Windows.Forms.Panel panel2;
        /// <summary>
        /// The grid is the only in-memory list of devices. Save writes its rows, Generate File
        /// reads IP, type, branch id and port from them, and the row position becomes DeviceId.
        /// </summary>
        private System.Windows.Forms.DataGridView dgvIPAddress;
        private System.Windows.Forms.DataGridViewTextBoxColumn IP;
        private System.Windows.Forms.ComboBox cboBranch;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cboDeviceType;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox txtIPAddress;
        private System.Windows.Forms.Label Label20;
        private System.Windows.Forms.Button btnAddIP;
        private System.Windows.Forms.GroupBox gbCompanySettings;
        private System.Windows.Forms.Panel pnlOnline;
        private System.Windows.Forms.TextBox txtUrl;
        private System.Windows.Forms.Label Label13;
        private System.Windows.Forms.ComboBox cboTimeInterval;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.DataGridViewTextBoxColumn DeviceType;
        private System.Windows.Forms.DataGridViewTextBoxColumn BranchName;
        /// <summary>
        /// This hidden column holds the branch id that is saved and exported. The visible
        /// BranchName column is display only.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn BranchId;
        /// <summary>
        /// Its index, 5, is hard-coded in dgvIPAddress_CellClick, so inserting a column before it
        /// breaks deletion.
        /// </summary>
        private System.Windows.Forms.DataGridViewLinkColumn Delete;
        private System.Windows.Forms.CheckBox chkWebService;
        private System.Windows.Forms.Label label1;
        public static System.Windows.Forms.GroupBox _gbCompanySettings;
        private System.Windows.Forms.TextBox txtPort;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DataGridViewTextBoxColumn Port;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Used by btnSave. Load declares its own local of the same name, which hides this field
        /// inside Load.
        /// </summary>
        private EncryptDecrypt _EncryptDecrypt = new EncryptDecrypt();
        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDataImportSetup));
            this.lnkLogin = new System.Windows.Forms.LinkLabel();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.FromDateDownload = new System.Windows.Forms.DateTimePicker();
            this.Label23 = new System.Windows.Forms.Label();
            this.btnDownload = new System.Windows.Forms.Button();
            this.Label24 = new System.Windows.Forms.Label();
            this.Label25 = new System.Windows.Forms.Label();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.gbIPAddressSettings = new System.Windows.Forms.GroupBox();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btnSave = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.dgvIPAddress = new System.Windows.Forms.DataGridView();
            this.IP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DeviceType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.BranchName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.BranchId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Port = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Delete = new System.Windows.Forms.DataGridViewLinkColumn();
            this.cboBranch = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cboDeviceType = new System.Windows.Forms.ComboBox();
            this.label11 = new System.Windows.Forms.Label();
            this.txtIPAddress = new System.Windows.Forms.TextBox();
            this.Label20 = new System.Windows.Forms.Label();
            this.btnAddIP = new System.Windows.Forms.Button();
            this.gbCompanySettings = new System.Windows.Forms.GroupBox();
            this.chkOffline = new System.Windows.Forms.CheckBox();
            this.cboTimeInterval = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.pnlOnline = new System.Windows.Forms.Panel();
            this.chkWebService = new System.Windows.Forms.CheckBox();
            this.txtUrl = new System.Windows.Forms.TextBox();
            this.Label13 = new System.Windows.Forms.Label();
            this.pnlOffline = new System.Windows.Forms.Panel();
            this.txtDataBase = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.txtComputerName = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtUserId = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.tabControl1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.gbIPAddressSettings.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvIPAddress)).BeginInit();
            this.gbCompanySettings.SuspendLayout();
            this.pnlOnline.SuspendLayout();
            this.pnlOffline.SuspendLayout();
            this.SuspendLayout();
            // 
            // lnkLogin
            // 
            this.lnkLogin.AutoSize = true;
            this.lnkLogin.Location = new System.Drawing.Point(299, 436);
            this.lnkLogin.Name = "lnkLogin";
            this.lnkLogin.Size = new System.Drawing.Size(64, 13);
            this.lnkLogin.TabIndex = 6;
            this.lnkLogin.TabStop = true;
            this.lnkLogin.Text = "Setup Login";
            this.lnkLogin.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkLogin_LinkClicked);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Location = new System.Drawing.Point(7, 9);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(356, 424);
            this.tabControl1.TabIndex = 7;
            // 
            // tabPage2
            // 
            this.tabPage2.BackColor = System.Drawing.Color.White;
            this.tabPage2.Controls.Add(this.label1);
            this.tabPage2.Controls.Add(this.groupBox1);
            this.tabPage2.Controls.Add(this.Label25);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(348, 394);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Manual Data Import";
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.White;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(13, 178);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(331, 73);
            this.label1.TabIndex = 14;
            this.label1.Text = "If automatic data import is not working, you can use this feature.\r\nSelect From D" +
                "ate.\r\nClick Download.\r\nGo to the attendance site.\r\nUpload this file.";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.FromDateDownload);
            this.groupBox1.Controls.Add(this.Label23);
            this.groupBox1.Controls.Add(this.btnDownload);
            this.groupBox1.Controls.Add(this.Label24);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox1.Location = new System.Drawing.Point(13, 22);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(331, 129);
            this.groupBox1.TabIndex = 13;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Manual Data Import";
            // 
            // FromDateDownload
            // 
            this.FromDateDownload.Location = new System.Drawing.Point(96, 25);
            this.FromDateDownload.Name = "FromDateDownload";
            this.FromDateDownload.Size = new System.Drawing.Size(216, 20);
            this.FromDateDownload.TabIndex = 9;
            // 
            // Label23
            // 
            this.Label23.AutoSize = true;
            this.Label23.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Label23.Location = new System.Drawing.Point(9, 28);
            this.Label23.Name = "Label23";
            this.Label23.Size = new System.Drawing.Size(62, 13);
            this.Label23.TabIndex = 7;
            this.Label23.Text = "From Date :";
            // 
            // btnDownload
            // 
            this.btnDownload.BackColor = System.Drawing.SystemColors.Control;
            this.btnDownload.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnDownload.Location = new System.Drawing.Point(194, 76);
            this.btnDownload.Name = "btnDownload";
            this.btnDownload.Size = new System.Drawing.Size(118, 23);
            this.btnDownload.TabIndex = 8;
            this.btnDownload.Text = "Generate File";
            this.btnDownload.UseVisualStyleBackColor = false;
            this.btnDownload.Click += new System.EventHandler(this.btnDownload_Click);
            // 
            // Label24
            // 
            this.Label24.AutoSize = true;
            this.Label24.ForeColor = System.Drawing.Color.Red;
            this.Label24.Location = new System.Drawing.Point(93, 48);
            this.Label24.Name = "Label24";
            this.Label24.Size = new System.Drawing.Size(226, 13);
            this.Label24.TabIndex = 10;
            this.Label24.Text = "* Select the date from when to import the data ";
            // 
            // Label25
            // 
            this.Label25.AutoSize = true;
            this.Label25.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Label25.Location = new System.Drawing.Point(13, 159);
            this.Label25.Name = "Label25";
            this.Label25.Size = new System.Drawing.Size(108, 13);
            this.Label25.TabIndex = 12;
            this.Label25.Text = "INSTRUCTIONS :";
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.Color.White;
            this.tabPage1.Controls.Add(this.gbIPAddressSettings);
            this.tabPage1.Controls.Add(this.gbCompanySettings);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(348, 398);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Data Import Setting(s)";
            // 
            // gbIPAddressSettings
            // 
            this.gbIPAddressSettings.Controls.Add(this.txtPort);
            this.gbIPAddressSettings.Controls.Add(this.label2);
            this.gbIPAddressSettings.Controls.Add(this.btnSave);
            this.gbIPAddressSettings.Controls.Add(this.panel2);
            this.gbIPAddressSettings.Controls.Add(this.cboBranch);
            this.gbIPAddressSettings.Controls.Add(this.label3);
            this.gbIPAddressSettings.Controls.Add(this.cboDeviceType);
            this.gbIPAddressSettings.Controls.Add(this.label11);
            this.gbIPAddressSettings.Controls.Add(this.txtIPAddress);
            this.gbIPAddressSettings.Controls.Add(this.Label20);
            this.gbIPAddressSettings.Controls.Add(this.btnAddIP);
            this.gbIPAddressSettings.Location = new System.Drawing.Point(7, 103);
            this.gbIPAddressSettings.Name = "gbIPAddressSettings";
            this.gbIPAddressSettings.Size = new System.Drawing.Size(336, 291);
            this.gbIPAddressSettings.TabIndex = 40;
            this.gbIPAddressSettings.TabStop = false;
            this.gbIPAddressSettings.Text = "IP Address Setting(s)";
            // 
            // txtPort
            // 
            this.txtPort.CausesValidation = false;
            this.txtPort.Location = new System.Drawing.Point(91, 106);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(135, 20);
            this.txtPort.TabIndex = 40;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 109);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(32, 13);
            this.label2.TabIndex = 39;
            this.label2.Text = "Port :";
            // 
            // btnSave
            // 
            this.btnSave.BackColor = System.Drawing.SystemColors.Control;
            this.btnSave.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnSave.Location = new System.Drawing.Point(250, 262);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 11;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = false;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.dgvIPAddress);
            this.panel2.Location = new System.Drawing.Point(13, 135);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(310, 119);
            this.panel2.TabIndex = 38;
            // 
            // dgvIPAddress
            // 
            this.dgvIPAddress.AllowUserToAddRows = false;
            this.dgvIPAddress.AllowUserToDeleteRows = false;
            this.dgvIPAddress.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvIPAddress.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.IP,
            this.DeviceType,
            this.BranchName,
            this.BranchId,
            this.Port,
            this.Delete});
            this.dgvIPAddress.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvIPAddress.Location = new System.Drawing.Point(0, 0);
            this.dgvIPAddress.Name = "dgvIPAddress";
            this.dgvIPAddress.ReadOnly = true;
            this.dgvIPAddress.RowHeadersVisible = false;
            this.dgvIPAddress.Size = new System.Drawing.Size(310, 119);
            this.dgvIPAddress.TabIndex = 19;
            this.dgvIPAddress.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvIPAddress_CellClick);
            // 
            // IP
            // 
            this.IP.DataPropertyName = "IP";
            this.IP.HeaderText = "IP";
            this.IP.Name = "IP";
            this.IP.ReadOnly = true;
            this.IP.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.IP.Width = 80;
            // 
            // DeviceType
            // 
            this.DeviceType.DataPropertyName = "DeviceType";
            this.DeviceType.HeaderText = "Device Type";
            this.DeviceType.Name = "DeviceType";
            this.DeviceType.ReadOnly = true;
            this.DeviceType.Width = 95;
            // 
            // BranchName
            // 
            this.BranchName.HeaderText = "Branch";
            this.BranchName.Name = "BranchName";
            this.BranchName.ReadOnly = true;
            this.BranchName.Width = 80;
            // 
            // BranchId
            // 
            this.BranchId.HeaderText = "BranchId";
            this.BranchId.Name = "BranchId";
            this.BranchId.ReadOnly = true;
            this.BranchId.Visible = false;
            // 
            // Port
            // 
            this.Port.HeaderText = "Port";
            this.Port.Name = "Port";
            this.Port.ReadOnly = true;
            // 
            // Delete
            // 
            this.Delete.HeaderText = "";
            this.Delete.Name = "Delete";
            this.Delete.ReadOnly = true;
            this.Delete.Text = "Delete";
            this.Delete.UseColumnTextForLinkValue = true;
            this.Delete.Width = 50;
            // 
            // cboBranch
            // 
            this.cboBranch.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboBranch.FormattingEnabled = true;
            this.cboBranch.Location = new System.Drawing.Point(92, 79);
            this.cboBranch.Name = "cboBranch";
            this.cboBranch.Size = new System.Drawing.Size(134, 21);
            this.cboBranch.TabIndex = 9;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 80);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(50, 13);
            this.label3.TabIndex = 35;
            this.label3.Text = "Branch : ";
            // 
            // cboDeviceType
            // 
            this.cboDeviceType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDeviceType.FormattingEnabled = true;
            this.cboDeviceType.Items.AddRange(new object[] {
            "Black & White",
            "Color"});
            this.cboDeviceType.Location = new System.Drawing.Point(93, 51);
            this.cboDeviceType.Name = "cboDeviceType";
            this.cboDeviceType.Size = new System.Drawing.Size(133, 21);
            this.cboDeviceType.TabIndex = 8;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(12, 54);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(77, 13);
            this.label11.TabIndex = 13;
            this.label11.Text = "Device Type : ";
            // 
            // txtIPAddress
            // 
            this.txtIPAddress.Location = new System.Drawing.Point(92, 25);
            this.txtIPAddress.Name = "txtIPAddress";
            this.txtIPAddress.Size = new System.Drawing.Size(134, 20);
            this.txtIPAddress.TabIndex = 7;
            // 
            // Label20
            // 
            this.Label20.AutoSize = true;
            this.Label20.Location = new System.Drawing.Point(12, 27);
            this.Label20.Name = "Label20";
            this.Label20.Size = new System.Drawing.Size(67, 13);
            this.Label20.TabIndex = 11;
            this.Label20.Text = "IP Address : ";
            // 
            // btnAddIP
            // 
            this.btnAddIP.BackColor = System.Drawing.SystemColors.Control;
            this.btnAddIP.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnAddIP.Location = new System.Drawing.Point(247, 106);
            this.btnAddIP.Name = "btnAddIP";
            this.btnAddIP.Size = new System.Drawing.Size(75, 23);
            this.btnAddIP.TabIndex = 10;
            this.btnAddIP.Text = "Add";
            this.btnAddIP.UseVisualStyleBackColor = false;
            this.btnAddIP.Click += new System.EventHandler(this.btnAddIP_Click);
            // 
            // gbCompanySettings
            // 
            this.gbCompanySettings.Controls.Add(this.chkOffline);
            this.gbCompanySettings.Controls.Add(this.cboTimeInterval);
            this.gbCompanySettings.Controls.Add(this.label5);
            this.gbCompanySettings.Controls.Add(this.pnlOnline);
            this.gbCompanySettings.Controls.Add(this.pnlOffline);
            this.gbCompanySettings.Enabled = false;
            this.gbCompanySettings.Location = new System.Drawing.Point(7, 8);
            this.gbCompanySettings.Name = "gbCompanySettings";
            this.gbCompanySettings.Size = new System.Drawing.Size(334, 92);
            this.gbCompanySettings.TabIndex = 39;
            this.gbCompanySettings.TabStop = false;
            this.gbCompanySettings.Text = "Company Settings";
            // 
            // chkOffline
            // 
            this.chkOffline.AutoSize = true;
            this.chkOffline.Location = new System.Drawing.Point(266, 69);
            this.chkOffline.Name = "chkOffline";
            this.chkOffline.Size = new System.Drawing.Size(56, 17);
            this.chkOffline.TabIndex = 6;
            this.chkOffline.Text = "Offline";
            this.chkOffline.UseVisualStyleBackColor = true;
            this.chkOffline.CheckedChanged += new System.EventHandler(this.chkOffline_CheckedChanged);
            // 
            // cboTimeInterval
            // 
            this.cboTimeInterval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTimeInterval.FormattingEnabled = true;
            this.cboTimeInterval.Location = new System.Drawing.Point(92, 65);
            this.cboTimeInterval.Name = "cboTimeInterval";
            this.cboTimeInterval.Size = new System.Drawing.Size(77, 21);
            this.cboTimeInterval.TabIndex = 5;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(11, 69);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(77, 13);
            this.label5.TabIndex = 36;
            this.label5.Text = "Import Interval:";
            // 
            // pnlOnline
            // 
            this.pnlOnline.Controls.Add(this.chkWebService);
            this.pnlOnline.Controls.Add(this.txtUrl);
            this.pnlOnline.Controls.Add(this.Label13);
            this.pnlOnline.Location = new System.Drawing.Point(13, 14);
            this.pnlOnline.Name = "pnlOnline";
            this.pnlOnline.Size = new System.Drawing.Size(321, 48);
            this.pnlOnline.TabIndex = 46;
            // 
            // chkWebService
            // 
            this.chkWebService.AutoSize = true;
            this.chkWebService.Location = new System.Drawing.Point(204, 29);
            this.chkWebService.Name = "chkWebService";
            this.chkWebService.Size = new System.Drawing.Size(105, 17);
            this.chkWebService.TabIndex = 46;
            this.chkWebService.Text = "Use web service";
            this.chkWebService.UseVisualStyleBackColor = true;
            // 
            // txtUrl
            // 
            this.txtUrl.Location = new System.Drawing.Point(78, 7);
            this.txtUrl.Name = "txtUrl";
            this.txtUrl.Size = new System.Drawing.Size(232, 20);
            this.txtUrl.TabIndex = 0;
            // 
            // Label13
            // 
            this.Label13.AutoSize = true;
            this.Label13.Location = new System.Drawing.Point(0, 9);
            this.Label13.Name = "Label13";
            this.Label13.Size = new System.Drawing.Size(69, 13);
            this.Label13.TabIndex = 41;
            this.Label13.Text = "URL : http:\\\\";
            // 
            // pnlOffline
            // 
            this.pnlOffline.Controls.Add(this.txtDataBase);
            this.pnlOffline.Controls.Add(this.label7);
            this.pnlOffline.Controls.Add(this.txtPassword);
            this.pnlOffline.Controls.Add(this.label8);
            this.pnlOffline.Controls.Add(this.txtComputerName);
            this.pnlOffline.Controls.Add(this.label4);
            this.pnlOffline.Controls.Add(this.txtUserId);
            this.pnlOffline.Controls.Add(this.label6);
            this.pnlOffline.Location = new System.Drawing.Point(11, 13);
            this.pnlOffline.Name = "pnlOffline";
            this.pnlOffline.Size = new System.Drawing.Size(323, 51);
            this.pnlOffline.TabIndex = 45;
            this.pnlOffline.Visible = false;
            // 
            // txtDataBase
            // 
            this.txtDataBase.Location = new System.Drawing.Point(239, 3);
            this.txtDataBase.Name = "txtDataBase";
            this.txtDataBase.Size = new System.Drawing.Size(80, 20);
            this.txtDataBase.TabIndex = 2;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(170, 5);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(53, 13);
            this.label7.TabIndex = 47;
            this.label7.Text = "Database";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(240, 29);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(80, 20);
            this.txtPassword.TabIndex = 4;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(172, 31);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(53, 13);
            this.label8.TabIndex = 45;
            this.label8.Text = "Password";
            // 
            // txtComputerName
            // 
            this.txtComputerName.Location = new System.Drawing.Point(87, 3);
            this.txtComputerName.Name = "txtComputerName";
            this.txtComputerName.Size = new System.Drawing.Size(80, 20);
            this.txtComputerName.TabIndex = 1;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(1, 5);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(81, 13);
            this.label4.TabIndex = 43;
            this.label4.Text = "Computer name";
            // 
            // txtUserId
            // 
            this.txtUserId.Location = new System.Drawing.Point(86, 29);
            this.txtUserId.Name = "txtUserId";
            this.txtUserId.Size = new System.Drawing.Size(80, 20);
            this.txtUserId.TabIndex = 3;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(1, 31);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(41, 13);
            this.label6.TabIndex = 41;
            this.label6.Text = "User Id";
            // 
            // frmDataImportSetup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(377, 455);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.lnkLogin);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmDataImportSetup";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Data Import Setup";
            this.Load += new System.EventHandler(this.frmDataImportSetup_Load);
            this.tabControl1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabPage1.ResumeLayout(false);
            this.gbIPAddressSettings.ResumeLayout(false);
            this.gbIPAddressSettings.PerformLayout();
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvIPAddress)).EndInit();
            this.gbCompanySettings.ResumeLayout(false);
            this.gbCompanySettings.PerformLayout();
            this.pnlOnline.ResumeLayout(false);
            this.pnlOnline.PerformLayout();
            this.pnlOffline.ResumeLayout(false);
            this.pnlOffline.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion 

        /// <summary>
        /// The login form opens modally, so this form waits until it closes. Nothing here reads the
        /// login form's result.
        /// </summary>
        private void lnkLogin_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            frmLogin frmLogin = new frmLogin();
            frmLogin.ShowDialog();
        }

        /// <summary>
        /// The interval items must be added before the settings are read, because the saved
        /// interval is matched against these items by Value.
        /// </summary>
        private void frmDataImportSetup_Load(object sender, EventArgs e)
        {
            // Value holds the minutes as a string. It is what gets saved and matched on load, so
            // changing a Value breaks settings files that were already saved.
            cboTimeInterval.Items.Add(new ComboboxItem { Text = "5 min", Value = "5" });
            cboTimeInterval.Items.Add(new ComboboxItem { Text = "10 min", Value = "10" });
            cboTimeInterval.Items.Add(new ComboboxItem { Text = "20 min", Value = "20" });
            cboTimeInterval.Items.Add(new ComboboxItem { Text = "30 min", Value = "30" });
            cboTimeInterval.Items.Add(new ComboboxItem { Text = "40 min", Value = "40" });
            cboTimeInterval.Items.Add(new ComboboxItem { Text = "50 min", Value = "50" });
            cboTimeInterval.Items.Add(new ComboboxItem { Text = "1 hr", Value = "60" });
            cboTimeInterval.Items.Add(new ComboboxItem { Text = "2 hr", Value = "120" });
            cboTimeInterval.Items.Add(new ComboboxItem { Text = "3 hr", Value = "180" });
            cboTimeInterval.Items.Add(new ComboboxItem { Text = "4 hr", Value = "240" });
            cboTimeInterval.Items.Add(new ComboboxItem { Text = "5 hr", Value = "300" });
            cboTimeInterval.Items.Add(new ComboboxItem { Text = "6 hr", Value = "360" });
            cboTimeInterval.Items.Add(new ComboboxItem { Text = "7 hr", Value = "420" });
            cboTimeInterval.Items.Add(new ComboboxItem { Text = "8 hr", Value = "480" });

            // The static copies let other forms reach these controls, for example to enable
            // gbCompanySettings, which starts disabled.
            _tabControl1 = tabControl1;
            _tabPage1 = tabPage1;
            _gbCompanySettings = gbCompanySettings;

            // Declared outside the parse loop so values carry from one device to the next. For the
            // first device, a missing element leaves an empty string.
            string IP = string.Empty, DeviceType = string.Empty, BranchId = string.Empty, Port = string.Empty;
            // If the fetched list is empty, every stored non-zero branch id is reset to "0" in the
            // loop below.
            List<Branch> Branches = new List<Branch>();

            #region Fill controls from setting xml
            // Any missing file, attribute or decryption failure lands in the empty catch. The
            // controls keep whatever was filled before the failure, so a first run starts with an
            // empty form.
            try
            {
                // A new instance of the same type as the field. Values it decrypts must have been
                // produced by the Encrypt calls in btnSave.
                EncryptDecrypt _EncryptDecrypt = new EncryptDecrypt();
                XmlDocument SetupXmldoc = new XmlDocument();
                // A relative path, so it resolves against the current working directory. If the
                // program starts from another folder, the file is not found.
                SetupXmldoc.Load("DataImportSetup.xml");

                string timeInterval = string.Empty;


                // Convert.ToBoolean accepts the "True" and "False" text that btnSave writes. Any
                // other text throws, and the catch then skips the rest of the loading.
                chkOffline.Checked = Convert.ToBoolean(_EncryptDecrypt.Decrypt(SetupXmldoc["Company"].Attributes["IsOffline"].Value));
                // In offline mode the URL is blanked, so GetBranches below is called with an empty
                // string.
                txtUrl.Text = chkOffline.Checked ? string.Empty : _EncryptDecrypt.Decrypt(SetupXmldoc["Company"].Attributes["Url"].Value);

                // Decrypted to the minutes string, for example "30" for the "30 min" item.
                timeInterval = _EncryptDecrypt.Decrypt(SetupXmldoc["Company"].Attributes["Interval"].Value);
                // This matches by the stored minutes string, for example "60" selects "1 hr". An
                // unknown value leaves nothing selected, and btnSave then refuses to save.
                cboTimeInterval.SelectedItem = cboTimeInterval.Items.Cast<ComboboxItem>().SingleOrDefault(item => item.Value.ToString() == timeInterval);
                // Helper.UseWebService is assigned only if reading gets this far. Otherwise it
                // keeps whatever value it had before.
                chkWebService.Checked = Convert.ToBoolean(_EncryptDecrypt.Decrypt(SetupXmldoc["Company"].Attributes["UseWebService"].Value));
                Helper.UseWebService = chkWebService.Checked;
                if (chkOffline.Checked)
                {
                    // These four attributes are written only in offline mode, so they are read
                    // only here. Reading them in online mode would throw on the missing attribute.
                    txtComputerName.Text = _EncryptDecrypt.Decrypt(SetupXmldoc["Company"].Attributes["ComputerName"].Value);
                    txtDataBase.Text = _EncryptDecrypt.Decrypt(SetupXmldoc["Company"].Attributes["DataBase"].Value);
                    txtUserId.Text = _EncryptDecrypt.Decrypt(SetupXmldoc["Company"].Attributes["UserId"].Value);
                    txtPassword.Text = _EncryptDecrypt.Decrypt(SetupXmldoc["Company"].Attributes["Password"].Value);

                    // Built only in offline mode, from the four decrypted fields.
                    Helper.connectionstring = "Data Source=" + txtComputerName.Text + " ; Initial Catalog=" + txtDataBase.Text + " ; User ID=" + txtUserId.Text + " ; Password=" + txtPassword.Text;
                }

                #region Get Branches
                // Called in both modes. If it throws, the device loop below is skipped and the
                // grid stays empty.
                Branches = Helper.GetBranches(txtUrl.Text);
                #endregion


                // Reset at each BranchId element, so a device without a matching branch shows a
                // blank branch name.
                string branchName = string.Empty;
                // The grid is rebuilt from the flat list of elements under the first child of
                // Company. A row is added only when a Port element is read, so each device's
                // elements must appear as IPAddress, DeviceType, BranchId, Port, with Port last,
                // as btnSave writes them. An element that is missing keeps the value read for the
                // previous device.
                for (int i = 0; i <  SetupXmldoc["Company"].ChildNodes[0].ChildNodes.Count; i++)
                {
                    // Elements are recognised by name. Any other element name is ignored.
                    if (SetupXmldoc["Company"].ChildNodes[0].ChildNodes[i].Name == "IPAddress")
                        IP = _EncryptDecrypt.Decrypt(SetupXmldoc["Company"].ChildNodes[0].ChildNodes[i].InnerText);
                    else if (SetupXmldoc["Company"].ChildNodes[0].ChildNodes[i].Name == "DeviceType")
                        DeviceType = _EncryptDecrypt.Decrypt(SetupXmldoc["Company"].ChildNodes[0].ChildNodes[i].InnerText);
                    else if (SetupXmldoc["Company"].ChildNodes[0].ChildNodes[i].Name == "BranchId")
                    {
                        // Must be numeric text. The Convert.ToInt32 below throws otherwise, and
                        // the outer catch stops loading the rest of the devices.
                        BranchId = _EncryptDecrypt.Decrypt(SetupXmldoc["Company"].ChildNodes[0].ChildNodes[i].InnerText);
                        branchName = string.Empty;
                        // A BranchId of "0" means no branch. A stored id that is not in the
                        // fetched branch list is turned back into "0".
                        if (BranchId != "0")
                        {
                            // SingleOrDefault throws if two fetched branches share an id. The
                            // outer catch then leaves the remaining devices unloaded.
                            var BranchCriteria = Branches.Where(p => p.BranchId == Convert.ToInt32(BranchId)).SingleOrDefault();
                            if (BranchCriteria != null)
                            {
                                branchName = BranchCriteria.BranchName;
                            }
                            else
                            {
                                BranchId = "0"; //default = 0
                            }
                        }
                    }
                    else if (SetupXmldoc["Company"].ChildNodes[0].ChildNodes[i].Name == "Port")
                    {
                        Port = _EncryptDecrypt.Decrypt(SetupXmldoc["Company"].ChildNodes[0].ChildNodes[i].InnerText);
                        // Five values fill the first five columns. The Delete column shows its
                        // column text, so it needs no value.
                        dgvIPAddress.Rows.Add(IP, DeviceType, branchName, BranchId, Port);

                    }

                }

            }
            catch { }
            // The branch list is bound only when there is a URL or offline mode is on. Otherwise
            // cboBranch stays empty and new rows get branch id "0".
            if (txtUrl.Text != string.Empty || chkOffline.Checked)
            {
                // The combo box binds the columns branch_name and branch_id of
                // Helper.BranchDataTable, and btnAddIP stores SelectedValue as the branch id.
                // These names must match that table's columns.
                cboBranch.DataSource = Helper.BranchDataTable;
                cboBranch.DisplayMember = "branch_name";
                cboBranch.ValueMember = "branch_id";
            }
            #endregion
        }

        /// <summary>
        /// Both an IP and a device type are required. Otherwise the click does nothing and shows no
        /// message. The new row exists only in the grid until Save is pressed.
        /// </summary>
        private void btnAddIP_Click(object sender, EventArgs e)
        {
            // Grid cells are 0 IP, 1 device type, 2 branch name, 3 hidden branch id, 4 port. An
            // empty branch stores "0" and an empty port defaults to 4370. Nothing checks for
            // duplicate addresses or whether the IP and port are well formed.
            if (txtIPAddress.Text != "" && cboDeviceType.Text != "")
                dgvIPAddress.Rows.Add(txtIPAddress.Text, cboDeviceType.Text, cboBranch.Text, (cboBranch.Text == string.Empty ? "0" : cboBranch.SelectedValue.ToString()), (txtPort.Text == string.Empty ? "4370" : txtPort.Text));
        }

        /// <summary>
        /// Rewrites the whole settings file from the current form, so rows deleted from the grid
        /// disappear from the file. The output must match what Load reads: a Company root with
        /// encrypted attributes, whose first child holds the repeated device elements.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            // Saving needs a chosen interval and at least one device. Otherwise nothing is written
            // and no message is shown.
            if (cboTimeInterval.Text != "" && dgvIPAddress.Rows.Count > 0)
            {
                // Indentation only affects layout. Load reads elements by name, and whitespace
                // nodes are not kept by XmlDocument by default.
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                // This overwrites the settings file in the current working directory, which is the
                // same relative path that Load reads.
                XmlWriter writer = XmlWriter.Create("DataImportSetup.xml", settings);

                //Start writing XML.
                writer.WriteStartDocument();
                // The comment node sits before the root, and Load reaches the root by the name
                // Company, so the comment does not affect reading.
                writer.WriteComment("This file is generated by the program.");

                //Simple elements.
                writer.WriteStartElement("Company");
                // When offline, Url is written as a plain empty string with no encryption. Load
                // never decrypts it in that case.
                writer.WriteAttributeString("Url", !chkOffline.Checked ? _EncryptDecrypt.Encrypt(txtUrl.Text) : string.Empty);

                // This is a copy of the current items. An item reached through SelectedIndex keeps
                // the same Value that Load matches on.
                List<ComboboxItem> TimeInterval = cboTimeInterval.Items.Cast<ComboboxItem>().ToList();
                // The interval is taken by SelectedIndex from the same item list, so the list
                // order must match the one built in Load.
                writer.WriteAttributeString("Interval", _EncryptDecrypt.Encrypt(TimeInterval[cboTimeInterval.SelectedIndex].Value.ToString()));

                // bool.ToString gives "True" or "False", which Convert.ToBoolean in Load parses
                // back.
                writer.WriteAttributeString("IsOffline", _EncryptDecrypt.Encrypt(chkOffline.Checked.ToString()));

                // Offline mode forces the web service flag off on screen before it is saved.
                if (chkOffline.Checked)
                    chkWebService.Checked = false;

                // Written after the offline override above, so offline mode always saves False
                // here.
                writer.WriteAttributeString("UseWebService", _EncryptDecrypt.Encrypt(chkWebService.Checked.ToString()));

                if (chkOffline.Checked)
                {
                    // These three values are trimmed, but the password below is not, so leading or
                    // trailing spaces stay part of it.
                    writer.WriteAttributeString("ComputerName", _EncryptDecrypt.Encrypt(txtComputerName.Text.Trim()));
                    writer.WriteAttributeString("DataBase", _EncryptDecrypt.Encrypt(txtDataBase.Text.Trim()));
                    writer.WriteAttributeString("UserId", _EncryptDecrypt.Encrypt(txtUserId.Text.Trim()));
                    writer.WriteAttributeString("Password", _EncryptDecrypt.Encrypt(txtPassword.Text));
                }

                // This element must be the first child of Company, because Load reads
                // ChildNodes[0] for the device list.
                writer.WriteStartElement("IPAddressDetails");

                // Cell 2, the branch name, is not saved. Load derives it again from the branch
                // list.
                foreach (DataGridViewRow dgvR in dgvIPAddress.Rows)
                {
                    // Every row added by btnAddIP or Load has cells 0, 1, 3 and 4 filled, so these
                    // ToString calls have values to read. The order of the four elements must stay
                    // as it is, because Load adds a row when it reads Port.
                    writer.WriteElementString("IPAddress", _EncryptDecrypt.Encrypt(dgvR.Cells[0].Value.ToString()));
                    writer.WriteElementString("DeviceType", _EncryptDecrypt.Encrypt(dgvR.Cells[1].Value.ToString()));
                    writer.WriteElementString("BranchId", _EncryptDecrypt.Encrypt(dgvR.Cells[3].Value.ToString()));
                    writer.WriteElementString("Port", _EncryptDecrypt.Encrypt(dgvR.Cells[4].Value.ToString()));
                }
                // Closes IPAddressDetails. WriteEndDocument then closes the still-open Company
                // element.
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                // Close releases the file, so a later Load or Save can open it again.
                writer.Close();

                MessageBox.Show("Saved successful.");
            }
        }
        /// <summary>
        /// CellClick still fires on a read-only grid, which is what lets the Delete link work.
        /// </summary>
        private void dgvIPAddress_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Column 5 is the Delete link column; clicking any of its cells removes that grid row,
            // and a click on its header (row -1) removes nothing.
            if (e.ColumnIndex == 5 && e.RowIndex >= 0) // Delete click,
            {
                // The row is removed only from the grid. The settings file keeps the device until
                // Save is pressed again.
                dgvIPAddress.Rows.RemoveAt(e.RowIndex);
            }
        }

        /// <summary>
        /// Cancelling the save dialog does nothing. Otherwise every grid device is read, the logs
        /// are filtered and sorted, and an XML export is written to the chosen path.
        /// </summary>
        private void btnDownload_Click(object sender, EventArgs e)
        {
            SaveFileDialog savedlog = new SaveFileDialog();
            // Only the suggested name. The file is always built under this name in the working
            // directory first.
            savedlog.FileName = "tblMagicPlus.xml";
            savedlog.DefaultExt = ".xml";
            savedlog.Filter = "XML Files (.xml)|*.xml";

            if (savedlog.ShowDialog() == DialogResult.OK)
            {

                // The button is disabled so it cannot be pressed again during the run, and it is
                // reset at the end of this block.
                btnDownload.Text = "Generating file. Please wait...";
                btnDownload.ForeColor = Color.Red;
                btnDownload.Enabled = false;

                // The button is reset below even when no device is set up.
                if (dgvIPAddress.Rows.Count == 0)
                    MessageBox.Show("Device is not set up.");
                else
                {
                    #region "Set DateTimePicker format to 12/31/2011"
                    // The thread culture is switched to M/d/yyyy with "/" and "." so that
                    // Convert.ToDateTime on the device's date text below parses month first. The
                    // change stays on the UI thread after this method returns.
                    CultureInfo culture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
                    // With this pattern, a device date such as "3/7/2011" is read as 7 March, not
                    // 3 July.
                    culture.DateTimeFormat.ShortDatePattern = "M/d/yyyy";
                    culture.DateTimeFormat.LongDatePattern = "dddd, MMMM dd, yyyy";
                    culture.DateTimeFormat.DateSeparator = "/";
                    culture.NumberFormat.NumberDecimalSeparator = ".";
                    // The UI culture is changed as well, so later dialogs and formatting on this
                    // thread also use M/d/yyyy.
                    Thread.CurrentThread.CurrentCulture = culture;
                    Thread.CurrentThread.CurrentUICulture = culture;
                    #endregion

                    #region "Attendance"
                    // One COM object is reused for every device, and each device is disconnected
                    // before the next one is read.
                    CZKEM czkem = new CZKEMClass();
                    // Logs from all devices go into this one list. They are split by IP again when
                    // the file is written.
                    List<Attendance> Attendance = new List<Attendance>();

                    // Rows are read in grid order. The loop index also gives the DeviceId below.
                    for (int i = 0; i < dgvIPAddress.Rows.Count; i++)
                    {
                        // Reset for each device, so one failed device does not carry a connection
                        // state to the next.
                        bool IsConnected = false;

                        // A retry happens only when Connect_Net throws. A false return ends the
                        // loop at once with IsConnected false.
                        for (int a = 0; a < 5; a++)//try to connect to device five times.
                        { try { IsConnected = czkem.Connect_Net(dgvIPAddress.Rows[i].Cells[0].Value.ToString(), Convert.ToInt32(dgvIPAddress.Rows[i].Cells[4].Value)); } catch { continue; } break; }

                        // Every read below depends on the connection just made. The Disconnect in
                        // finally closes it before the next device is tried.
                        if (IsConnected)
                        {
                            // These variables are filled by ref or out on each log call, and they
                            // are overwritten by every record.
                            int VerifyMode = 0, InOutMode = 0, EnrollNumber = 0;
                            string SEnrollNumber = string.Empty;
                            int Year = 0, Month = 0, Day = 0, Hour = 0, Minute = 0, Second = 0;
                            string data = string.Empty;
                            Console.WriteLine("[{0}] Gathering data from device.....", DateTime.Now);
                            try
                            {
                                // If this returns false, no logs are read from that device and no
                                // message is shown.
                                if (czkem.ReadGeneralLogData(1))
                                {
                                    // The device type must be exactly "Black & White" or "Color", the
                                    // two cboDeviceType items. Any other text reads no logs from that
                                    // device.
                                    if (dgvIPAddress.Rows[i].Cells[1].Value.ToString() == "Black & White")
                                    {
                                        // The loop ends when the call returns false, once the
                                        // device has no more records.
                                        while (czkem.GetGeneralLogDataStr(1, ref EnrollNumber, ref VerifyMode, ref InOutMode, ref data))
                                        {
                                            // The log text is expected as "date time" separated by one
                                            // space. d[0] is parsed under the culture set above, and
                                            // d[1] is kept as written.
                                            string[] d = data.Split(' ');

                                            // A new object is made per record, so list entries
                                            // never share state.
                                            Attendance att = new Attendance();
                                            // DeviceId is the row's position in the grid, counted from
                                            // 1. Reordering or deleting rows changes the ids of later
                                            // devices.
                                            att.DeviceId = i + 1;
                                            att.EnrollNumber = EnrollNumber;
                                            att.VerifyMode = VerifyMode;
                                            att.InOutMode = InOutMode;
                                            // The date is normalised to two-digit month and day.
                                            // For example, "3/7/2011" becomes "03/07/2011".
                                            att.SignInDate = Convert.ToDateTime(d[0]).ToString("MM/dd/yyyy");
                                            att.SignInTime = d[1];
                                            // The date is parsed again as MM/dd/yyyy plus the time
                                            // under en-US. For example "3/7/2011 08:05:00" becomes 7
                                            // March 2011 08:05.
                                            att.SignInDateTime = Convert.ToDateTime(att.SignInDate + " " + att.SignInTime, new CultureInfo("en-us"));
                                            // The IP is kept on each record because the export
                                            // later groups records by IP.
                                            att.IpAddress = dgvIPAddress.Rows[i].Cells[0].Value.ToString();
                                            // The hidden branch id cell must be numeric. "0" marks
                                            // a device with no branch.
                                            att.BranchId = Convert.ToInt32(dgvIPAddress.Rows[i].Cells[3].Value);

                                            Attendance.Add(att);
                                        }
                                    }
                                    else if (dgvIPAddress.Rows[i].Cells[1].Value.ToString() == "Color")
                                    {
                                        // The color devices return the date and time as separate
                                        // numbers instead of text, so no string parsing is needed.
                                        while (czkem.SSR_GetGeneralLogData(1, out SEnrollNumber, out VerifyMode, out InOutMode, out Year, out Month, out Day, out Hour, out Minute, out Second)) //Get the log data from the memory
                                        {
                                            Attendance att = new Attendance();
                                            att.DeviceId = i + 1;
                                            // SSR enroll numbers are strings, and a non-numeric value
                                            // throws here.
                                            att.EnrollNumber = Convert.ToInt32(SEnrollNumber);
                                            att.VerifyMode = VerifyMode;
                                            att.InOutMode = InOutMode;
                                            // This text is day/month/year, but the export uses only
                                            // SignInDateTime.
                                            att.SignInDate = Day + "/" + Month + "/" + Year;
                                            att.SignInTime = Hour.ToString() + ":" + Minute.ToString() + ":" + Second.ToString();
                                            // The DateTime constructor throws if the device
                                            // returns impossible parts, such as month 0.
                                            att.SignInDateTime = new DateTime(Year, Month, Day, Hour, Minute, Second);
                                            att.IpAddress = dgvIPAddress.Rows[i].Cells[0].Value.ToString();
                                            att.BranchId = Convert.ToInt32(dgvIPAddress.Rows[i].Cells[3].Value);
                                            Attendance.Add(att);
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                // Disconnect runs even when parsing throws. The exception then
                                // leaves this handler before the button reset, so the button stays
                                // disabled.
                                czkem.Disconnect();
                            }
                        }
                        else
                        {
                            // A failed device is reported and skipped. The export still goes ahead
                            // with the other devices.
                            MessageBox.Show(string.Format("Data Generation failed: Could not connect to device({0}).....", dgvIPAddress.Rows[i].Cells[0].Value.ToString()));
                        }

                    }

                    // The From Date is compared by date only, so records from that whole day are
                    // kept. The result is sorted by time.
                    List<Attendance> Logs = Attendance.Where(p => p.SignInDateTime.Date >= FromDateDownload.Value.Date).OrderBy(p => p.SignInDateTime).ToList();


                    // Indentation only affects how the export file looks.
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;
                    // The file is first written to the working directory and then copied over the
                    // chosen path.
                    XmlWriter writer = XmlWriter.Create("tblMagicPlus.xml", settings);

                    //Start writing XML.
                    writer.WriteStartDocument();

                    // Each record is written as one row element under results. Devices with no
                    // records add nothing.
                    writer.WriteStartElement("results");
                    // The counter starts at 1 and is not reset between devices.
                    int ctr = 1;

                    //Add Employee Export to XML   
                    foreach (DataGridViewRow dgvR in this.dgvIPAddress.Rows)
                    {
                        // Grouping by grid row means the output lists devices in grid order, with
                        // each device's records in time order. Two rows with the same IP would
                        // write that device's records twice.
                        List<Attendance> LogPerDevice = Logs.Where(p => p.IpAddress == dgvR.Cells[0].Value.ToString()).ToList();

                        #region "Export XML"

                        foreach (Attendance att in LogPerDevice)
                        {
                            // Each attribute comes from the Attendance fields. The three date and
                            // time values come only from SignInDateTime.
                            writer.WriteStartElement("row");
                            // RowID runs from 1 across all devices, without restarting per device.
                            writer.WriteAttributeString("RowID", ctr.ToString());
                            writer.WriteAttributeString("EnrollNumber", att.EnrollNumber.ToString());
                            writer.WriteAttributeString("VerifyMode", att.VerifyMode.ToString());
                            writer.WriteAttributeString("InoutMode", att.InOutMode.ToString());
                            // In a custom format, "/" stands for the culture's date separator. It
                            // comes out as "/" because the culture set above uses that separator.
                            writer.WriteAttributeString("SignInDate", att.SignInDateTime.ToString("MM/dd/yyyy"));
                            // HH gives 24-hour time. For example, 2:05 pm is written as 14:05:00.
                            writer.WriteAttributeString("SignInTime", att.SignInDateTime.ToString("HH:mm:ss"));
                            writer.WriteAttributeString("SignInDateTime", att.SignInDateTime.ToString("MM/dd/yyyy HH:mm:ss"));
                            writer.WriteAttributeString("BranchID", att.BranchId.ToString());
                            writer.WriteAttributeString("IpAddress", att.IpAddress);
                            writer.WriteEndElement();

                            ctr += 1;
                        }
                        #endregion

                    }
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                    writer.Close();

                    // When the user picked the working-directory file itself, it already holds the
                    // output and no copy is made. Otherwise an existing file at the chosen path is
                    // overwritten.
                    if (Path.GetFullPath(savedlog.FileName) != Path.GetFullPath("tblMagicPlus.xml"))
                        File.Copy("tblMagicPlus.xml", savedlog.FileName, true);
                    // This message appears even when some devices failed to connect or no record
                    // met the From Date.
                    MessageBox.Show("Data file generated successfully.");

                    #endregion
                }

                // Runs after both the success path and the "not set up" message, so the button is
                // usable again.
                btnDownload.Text = "Generate file";
                btnDownload.ForeColor = Color.Black;
                btnDownload.Enabled = true;
            }
        }

        /// <summary>
        /// The two panels sit in the same place, so only one shows at a time. Load sets
        /// chkOffline.Checked, which raises this handler when the value changes, so the panels
        /// match the saved mode.
        /// </summary>
        private void chkOffline_CheckedChanged(object sender, EventArgs e)
        {
            if (chkOffline.Checked)
            {
                pnlOffline.Visible = true;
                pnlOnline.Visible = false;
            }
            else
            {
                pnlOffline.Visible = false;
                pnlOnline.Visible = true;
            }
        }
    }
}

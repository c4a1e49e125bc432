/*
 * A fixed-size login dialog for the setup window. Pressing Login, or Enter through AcceptButton,
 * checks the two boxes against the SetupUserName and SetupPassword application settings. On a
 * match it enables the company settings group and selects the first tab of frmDataImportSetup
 * through that class's static members, then closes itself; otherwise it shows a message and stays
 * open.
 */
using System;
using System.Windows.Forms;

namespace DataImportSetup
{
    public class frmLogin : System.Windows.Forms.Form
    {

        #region "Windows Form Designer generated code "
        public frmLogin()
        {
            //This call is required by the Windows Form Designer.
            InitializeComponent();
        }
        //Form overrides dispose to clean up the component list.
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.TextBox txtUserName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label label2;
        internal System.Windows.Forms.Button btnLogin;
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btnLogin = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new System.Drawing.Point(92, 15);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new System.Drawing.Size(150, 20);
            this.txtUserName.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(66, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "User Name :";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(92, 41);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(150, 20);
            this.txtPassword.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 44);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(59, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Password :";
            // 
            // btnLogin
            // 
            this.btnLogin.BackColor = System.Drawing.SystemColors.Control;
            this.btnLogin.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnLogin.Location = new System.Drawing.Point(167, 70);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(75, 23);
            this.btnLogin.TabIndex = 2;
            this.btnLogin.Text = "Login";
            this.btnLogin.UseVisualStyleBackColor = false;
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            // 
            // frmLogin
            // 
            this.AcceptButton = this.btnLogin;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(257, 105);
            this.Controls.Add(this.txtUserName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnLogin);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmLogin";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Setup Login";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion 

        private void btnLogin_Click(object sender, EventArgs e)
        {
            // The right pair opens Company Settings on the setup form through its static copies.
            if (txtUserName.Text == string.Empty || txtPassword.Text == string.Empty)
                MessageBox.Show("Enter the user name and password.");
            else if (txtUserName.Text == Properties.Settings.Default.SetupUserName && txtPassword.Text == Properties.Settings.Default.SetupPassword)
            {
                frmDataImportSetup._gbCompanySettings.Enabled = true;
                frmDataImportSetup._tabControl1.SelectedTab = frmDataImportSetup._tabPage1;
                // The dialog closes only on success, so after either message the user can try
                // again in the same window.
                this.Close();
            }
            else
                MessageBox.Show("Invalid user name or password.");
        }
    }
}

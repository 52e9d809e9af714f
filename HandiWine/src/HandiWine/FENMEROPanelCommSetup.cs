/*
 * Edits the communication settings: each control's Tag names its key in the shared Config, and its
 * starting value is read from there when the control is built. Any text edit or RAS choice only
 * enables the tick button. Pressing the button, or Enter in a text box, writes every control back
 * to Config under its Tag. Activate rebuilds the RAS list each time the panel is shown.
 */
using System;
using System.Drawing;
using System.Data.SqlServerCe;
using System.Windows.Forms;
using FENMERO;

namespace HandiWine
{
    // ====================================================================
    public class FENMEROPanelCommSetup : FENMEROPanel
    {
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private Label label7;
        private Label label8;
        private Label label9;
        private FENMEROTextBox txtCompanyNumber;
        private FENMEROTextBox txtCompanyPassword;
        private FENMEROTextBox txtUnitId;
        private FENMEROCheckBox chkContribute;
        private FENMEROTextBox txtWebAddress;
        private FENMEROComboBox cboRASEntry;
        private FENMEROTextBox txtRASUser;
        private FENMEROTextBox txtRASPassword;
        private FENMEROTextBox txtRASPhoneNumber;
        private FENMERO.CButton btnUpdate;

        private Config m_oConfig;

        public FENMEROPanelCommSetup(Config oConfig)
            : base(null)
        {
            // Must be set before InitializeComponent, which reads every starting value from it.
            m_oConfig = oConfig;
            this.InitializeComponent();
        }

        // =============================================================
        protected void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.txtCompanyNumber = new FENMERO.FENMEROTextBox();
            this.txtCompanyPassword = new FENMERO.FENMEROTextBox();
            this.txtUnitId = new FENMERO.FENMEROTextBox();
            this.chkContribute = new FENMERO.FENMEROCheckBox();
            this.txtWebAddress = new FENMERO.FENMEROTextBox();
            this.cboRASEntry = new FENMERO.FENMEROComboBox();
            this.txtRASUser = new FENMERO.FENMEROTextBox();
            this.txtRASPassword = new FENMERO.FENMEROTextBox();
            this.txtRASPhoneNumber = new FENMERO.FENMEROTextBox();
            this.btnUpdate = new FENMERO.CButton();
            // 
            // label1
            // 
            this.label1.Bounds = new System.Drawing.Rectangle(8, 0, 112, 16);
            this.label1.Text = "Registered Name";
            // 
            // txtCompanyNumber
            // 
            this.txtCompanyNumber.Bounds = new System.Drawing.Rectangle(120, 0, 112, 22);
            this.txtCompanyNumber.MaxLength = 40;
            this.txtCompanyNumber.Tag = "WSU";
            this.txtCompanyNumber.Text = m_oConfig[this.txtCompanyNumber.Tag];
            this.txtCompanyNumber.TextChanged += new System.EventHandler(this.ConfigChanged);
            this.txtCompanyNumber.OnEnterKey += new EventHandler(this.btnUpdate_Click);
            // 
            // label2
            // 
            this.label2.Bounds = new System.Drawing.Rectangle(8, 22, 112, 16);
            this.label2.Text = "Registration Code";
            // 
            // txtCompanyPassword
            // 
            this.txtCompanyPassword.Bounds = new System.Drawing.Rectangle(120, 22, 112, 22);
            this.txtCompanyPassword.MaxLength = 20;
            this.txtCompanyPassword.PasswordChar = '*';
            this.txtCompanyPassword.Tag = "WSP";
            this.txtCompanyPassword.Text = m_oConfig[this.txtCompanyPassword.Tag];
            this.txtCompanyPassword.TextChanged += new System.EventHandler(this.ConfigChanged);
            this.txtCompanyPassword.OnEnterKey += new EventHandler(this.btnUpdate_Click);
            // 
            // label3
            // 
            this.label3.Visible = false;
            this.label3.Bounds = new System.Drawing.Rectangle(8, 44, 112, 16);
            this.label3.Text = "Registered Name";
            // 
            // txtUnitId
            // 
            this.txtUnitId.Visible = false;
            this.txtUnitId.Bounds = new System.Drawing.Rectangle(120, 44, 112, 22);
            this.txtUnitId.MaxLength = 20;
            this.txtUnitId.Tag = "WSU";
            this.txtUnitId.Text = m_oConfig[this.txtUnitId.Tag];
            this.txtUnitId.TextChanged += new System.EventHandler(this.ConfigChanged);
            this.txtUnitId.OnEnterKey += new EventHandler(this.btnUpdate_Click);
            // 
            // label9
            // 
            this.label9.Bounds = new System.Drawing.Rectangle(8, 66, 112, 16);
            this.label9.Text = "Contribute";
            this.label9.Visible = false;
            // 
            // chkContribute
            // 
            this.chkContribute.Visible = false;
            this.chkContribute.Bounds = new System.Drawing.Rectangle(120, 66, 22, 22);
            this.chkContribute.Tag = "CON";
            this.chkContribute.Checked = (m_oConfig[this.chkContribute.Tag] == "Y");

            // 
            // label4
            // 
            this.label4.Bounds = new System.Drawing.Rectangle(8, 86, 112, 16);
            this.label4.Text = "Web Service Address";
            // 
            // txtWebAddress
            // 
            this.txtWebAddress.Bounds = new System.Drawing.Rectangle(8, 102, 224, 22);
            this.txtWebAddress.Tag = "WSS";
            this.txtWebAddress.Text = m_oConfig[this.txtWebAddress.Tag];
            this.txtWebAddress.TextChanged += new System.EventHandler(this.ConfigChanged);
            this.txtWebAddress.OnEnterKey += new EventHandler(this.btnUpdate_Click);
            // 
            // label5
            // 
            this.label5.Bounds = new System.Drawing.Rectangle(8, 126, 112, 16);
            this.label5.Text = "RAS Connection";
            // 
            // cboRASEntry
            // 
            this.cboRASEntry.Tag = "RAN";
            this.cboRASEntry.Bounds = new System.Drawing.Rectangle(8, 142, 224, 22);
            this.cboRASEntry.SelectedIndexChanged += new System.EventHandler(this.ConfigChanged);
            // 
            // label6
            // 
            this.label6.Bounds = new System.Drawing.Rectangle(8, 164, 112, 16);
            this.label6.Text = "RAS User";
            // 
            // txtRASUser
            // 
            this.txtRASUser.Bounds = new System.Drawing.Rectangle(120, 164, 112, 22);
            this.txtRASUser.Tag = "RAU";
            this.txtRASUser.Text = m_oConfig[this.txtRASUser.Tag];
            this.txtRASUser.TextChanged += new System.EventHandler(this.ConfigChanged);
            this.txtRASUser.OnEnterKey += new EventHandler(this.btnUpdate_Click);
            // 
            // label7
            // 
            this.label7.Bounds = new System.Drawing.Rectangle(8, 186, 112, 16);
            this.label7.Text = "RAS Pass";
            // 
            // txtRASPassword
            // 
            this.txtRASPassword.Bounds = new System.Drawing.Rectangle(120, 186, 112, 22);
            this.txtRASPassword.Tag = "RAP";
            this.txtRASPassword.Text = m_oConfig[this.txtRASPassword.Tag];
            this.txtRASPassword.TextChanged += new System.EventHandler(this.ConfigChanged);
            this.txtRASPassword.OnEnterKey += new EventHandler(this.btnUpdate_Click);
            // 
            // label8
            // 
            this.label8.Bounds = new System.Drawing.Rectangle(8, 208, 112, 16);
            this.label8.Text = "RAS Ph Num";
            // 
            // txtRASPhoneNumber
            // 
            this.txtRASPhoneNumber.Bounds = new System.Drawing.Rectangle(120, 208, 112, 22);
            this.txtRASPhoneNumber.Tag = "RAH";
            this.txtRASPhoneNumber.Text = m_oConfig[this.txtRASPhoneNumber.Tag];
            this.txtRASPhoneNumber.TextChanged += new System.EventHandler(this.ConfigChanged);
            this.txtRASPhoneNumber.OnEnterKey += new EventHandler(this.btnUpdate_Click);
            // 
            // btnUpdate
            // 
            this.btnUpdate.Bounds = new System.Drawing.Rectangle(93, 244, 50, 20);
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            this.btnUpdate.BitmapName = "tick-c.bmp";
            this.btnUpdate.Enabled = false;

            this.Controls.Add(btnUpdate);
            this.Controls.Add(txtRASPhoneNumber);
            this.Controls.Add(txtRASPassword);
            this.Controls.Add(txtRASUser);
            this.Controls.Add(cboRASEntry);
            this.Controls.Add(txtWebAddress);
            this.Controls.Add(chkContribute);
            this.Controls.Add(txtUnitId);
            this.Controls.Add(txtCompanyPassword);
            this.Controls.Add(txtCompanyNumber);
            this.Controls.Add(label9);
            this.Controls.Add(label8);
            this.Controls.Add(label7);
            this.Controls.Add(label6);
            this.Controls.Add(label5);
            this.Controls.Add(label4);
            this.Controls.Add(label3);
            this.Controls.Add(label2);
            this.Controls.Add(label1);
        }

        // =============================================================
        override public void Activate()
        {
            base.Activate();

            // Filling and selecting here is no edit, so it does not enable the tick button.
            cboRASEntry.SelectedIndexChanged -= new System.EventHandler(this.ConfigChanged);
            // Rebuilt on every activation from the RAS phone book, with "None" always first to
            // stand for no chosen entry.
            cboRASEntry.Items.Clear();
            cboRASEntry.Items.Add("None");
            System.RAS.RAS oRas = new System.RAS.RAS();
            string[] sPhoneBook = oRas.EnumEntries();
            if (sPhoneBook != null)
            {
                foreach (string sEntry in sPhoneBook)
                {
                    if( sEntry != null )
                        cboRASEntry.Items.Add(sEntry);
                }
            }

            // An empty saved name selects "None"; otherwise the saved entry is selected by its
            // text.
            if (m_oConfig[cboRASEntry.Tag] == "")
                cboRASEntry.SelectedItem = "None";
            else
                cboRASEntry.SelectedItem = m_oConfig[cboRASEntry.Tag];
            cboRASEntry.SelectedIndexChanged += new System.EventHandler(this.ConfigChanged);
            
            oRas = null;

            this.txtCompanyNumber.Focus();
        }

        // =============================================================
	    private void ConfigChanged (object sender, System.EventArgs e) 
        {
            // Nothing reaches Config until btnUpdate_Click runs.
            btnUpdate.Enabled = true;
        }

        // =============================================================
        private void btnUpdate_Click(object sender, System.EventArgs e) 
        {
            
            // Controls are visited in the order they were added, so when two share a tag the later
            // one wins: txtUnitId and txtCompanyNumber both use WSU, and txtCompanyNumber's text
            // is written last.
            foreach(Control oControl in this.Controls)
            {
                if (oControl is FENMEROTextBox)
                {
                    FENMEROTextBox oTextBox = (FENMEROTextBox)oControl;
                    m_oConfig[oTextBox.Tag] = oTextBox.Text;
                }
                else if (oControl is FENMEROComboBox)
                {
                    FENMEROComboBox oComboBox = (FENMEROComboBox)oControl;
                    // Stores the shown text, so choosing "None" saves the word None, which
                    // Activate then selects again.
                    m_oConfig[oComboBox.Tag] = oComboBox.Text;
                }
                else if (oControl is FENMEROCheckBox)
                {
                    FENMEROCheckBox oCheckBox = (FENMEROCheckBox)oControl;
                    // "Y" is what InitializeComponent tests for; unticked stores an empty string.
                    m_oConfig[oCheckBox.Tag] = chkContribute.Checked ? "Y" : "";
                }
            }

            btnUpdate.Enabled = false;
        }
    }
 }

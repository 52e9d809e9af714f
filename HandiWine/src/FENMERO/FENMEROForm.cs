/*
 * Abstract maximized form that hosts named panels and shows one at a time. A panel is built on
 * first request by the subclass's CreatePanel, added to the form's controls and cached by name;
 * later requests reuse it. One InputPanel, held in a static field of FENMEROTextBox, is shared by
 * all forms. Its enabled state is passed to the current panel when a panel is shown, when the form
 * is activated and whenever the state changes.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace FENMERO
{
    public abstract class FENMEROForm : Form
    {
        /// <summary>
        /// Returns the panel for a name, or null, in which case ShowPanel shows nothing.
        /// </summary>
        protected abstract FENMEROPanel CreatePanel(string sPanelName);
        protected string m_sAppName = "";
        protected FENMEROPanel m_oCurrentPanel = null;
        protected Hashtable m_oPanels;

        public FENMEROForm()
        {
            m_oPanels = new Hashtable();
            this.WindowState = FormWindowState.Maximized;
            if(FENMEROTextBox.InputPanel == null)
            {
                // The input panel is shared through a static field; each form adds its handler
                // and removes it when closed.
                FENMEROTextBox.InputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
            }
            FENMEROTextBox.InputPanel.EnabledChanged += new EventHandler(InputPanel_EnabledChanged);
            this.Activated += new EventHandler(FENMEROForm_Activated);
            this.Closed += new EventHandler(FENMEROForm_Closed);
        }

        private void FENMEROForm_Closed(object sender, EventArgs e)
        {
            // A new delegate for the same method on this instance equals the one added, so this
            // removes it and the shared input panel stops calling into a closed form.
            FENMEROTextBox.InputPanel.EnabledChanged -= new EventHandler(InputPanel_EnabledChanged);
        }

        protected FENMEROPanel GetPanel(string sPanelName)
        {
            FENMEROPanel oPanel = null;
            // Hashtable returns null for a missing key, so an unknown name yields null.
            if (m_oPanels[sPanelName] != null)
            {
                oPanel = (FENMEROPanel)m_oPanels[sPanelName];
            }
            return oPanel;
        }

        protected virtual void ShowPanel(string sPanelName)
        {
            ShowWait(true);
            FENMEROPanel oPanel = GetPanel(sPanelName);
            if (oPanel == null)
            {
                oPanel = CreatePanel(sPanelName);
                if (oPanel != null)
                {
                    Controls.Add(oPanel);
                    // Add throws on a duplicate name, but GetPanel returned null just before, so
                    // the name is not yet cached.
                    m_oPanels.Add(sPanelName, oPanel);
                }
            }

            if (oPanel != null)
            {
                ShowPanel(oPanel);
            }
            ShowWait(false);
        }

        protected virtual void ShowPanel(FENMEROPanel oPanelToShow)
        {
            ShowWait(true);
            // Only panels in m_oPanels are considered: a panel never added there is not shown,
            // while every registered panel is still hidden by the second loop.
            foreach (FENMEROPanel oPanel in m_oPanels.Values)
            {
                if (oPanel == oPanelToShow)
                {
                    oPanel.Visible = true;
                    this.Text = m_sAppName;

                    oPanel.Activate();
                    m_oCurrentPanel = oPanel;
                    // The newly current panel gets the present input panel state right away.
                    oPanel.SIPState = FENMEROTextBox.InputPanel.Enabled;
                }
            }

            foreach (FENMEROPanel oPanel in m_oPanels.Values)
            {
                if (oPanel != oPanelToShow)
                {
                    // Only panels that are active or visible are hidden and deactivated, so an
                    // idle panel gets no extra Deactivate call.
                    if (oPanel.Activated || oPanel.Visible)
                    {
                        oPanel.Visible = false;
                        oPanel.Deactivate();
                    }
                }
            }
            ShowWait(false);
        }

        private void InputPanel_EnabledChanged(object sender, EventArgs e)
        {
            if (m_oCurrentPanel != null)
            {
                m_oCurrentPanel.SIPState = FENMEROTextBox.InputPanel.Enabled;
            }
        }

        private void FENMEROForm_Activated(object sender, EventArgs e)
        {
            if (m_oCurrentPanel != null)
            {
                m_oCurrentPanel.SIPState = FENMEROTextBox.InputPanel.Enabled;
            }
        }

        protected void ShowWait(bool bWait)
        {
            if (bWait)
            {
                Cursor.Current = Cursors.WaitCursor;
            }
            else
            {
                Cursor.Current = Cursors.Default;
            }
        }
    }
}

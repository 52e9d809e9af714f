/*
 * Lets the user tick which Wine table columns, plus three reviewer fields, are searched, saved in
 * Config under SRC as names each ended by ";". The constructor builds the checked list from the
 * table's column names and the saved string, and ticking only sets a change flag. On deactivation
 * the ticked names are joined in list order and, if they differ from the saved string, are written
 * to Config and raised as a SearchCriteria event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlServerCe;
using FENMERO;
 
namespace HandiWine
{
    // ====================================================================
    public class FENMEROPanelSearchSetup : FENMEROPanel
    {
	    private FENMEROListView lstSearchFields;
        /// <summary>
        /// SaveSearchCriteria does nothing while this is false.
        /// </summary>
        private bool m_bChanged;
        private Config m_oConfig;
        /// <summary>
        /// Last saved list, such as "id_reviewer;review_date;", kept to detect a real change.
        /// </summary>
        private string m_sSearchFields = "";

        // =============================================================
	    public FENMEROPanelSearchSetup(Config oConfig, SqlCeConnection oConnection) : base (oConnection)
	    {
            m_oConfig = oConfig;

            lstSearchFields = new FENMEROListView();
            lstSearchFields.Bounds = new Rectangle(7, 7, 226, 255);
            lstSearchFields.FullRowSelect = true;
            lstSearchFields.View = View.Details;
            lstSearchFields.CheckBoxes = true;
            lstSearchFields.Columns.Add("Search Field", 240, HorizontalAlignment.Left);
            lstSearchFields.ItemCheck += new ItemCheckEventHandler(lstSearchFields_ItemCheck);

            this.Controls.Add(lstSearchFields);
            this.LoadSearchCriteria();

            // Cleared after loading so that no check state set while filling the list counts as a
            // user change.
            m_bChanged = false;
	    }
	 
        // =============================================================
        override public void Deactivate()
        {
            base.Deactivate();
            // Saving happens on leaving the panel, so no confirm button is needed.
            this.SaveSearchCriteria();
        }

        // =============================================================
        private void LoadSearchCriteria()
        {
            m_sSearchFields = m_oConfig["SRC"];

            SqlCeCommand oCommand = m_oConnection.CreateCommand();
            // Only the reader's column names are used, not its rows.
            oCommand.CommandText = "SELECT * FROM Wine";

            SqlCeDataReader oReader = null;

            try
            {
                oReader = oCommand.ExecuteReader();

                // Starts at 1, so the table's first column is never offered.
                for (int ii = 1; ii < oReader.FieldCount; ii++)
                {
                    string sFieldName = oReader.GetName(ii);
                    // Exclude fields with "updated" in them as these are for internal use only
                    if (sFieldName.IndexOf("updated") < 0)
                        AddFieldName(sFieldName);
                }

                // Add reviewer fields as they do not exist in the wine table
                AddFieldName("id_reviewer");
                AddFieldName("review_date");
                AddFieldName("review_comments");
                
                lstSearchFields.Items[0].Selected = true;
            }
            catch (SqlCeException e)
            {
                DebugMessage(oCommand.CommandText + " : " + e.Message + " : " + e.ToString());
            }

            // Closed outside the try so the reader is released whether or not the query failed.
            if (oReader != null)
                oReader.Close();

            oCommand.Dispose();
        }

        // =============================================================
        private void AddFieldName(string sFieldName)
        {
            bool bChecked = false;
            // A field is ticked when its whole name, ended by ";", appears in the saved list.
            if ((";" + m_sSearchFields).IndexOf(";" + sFieldName + ";") >= 0)
                bChecked = true;

            // A leading id_ is dropped from the shown name: id_reviewer gives first letter R plus
            // "eviewer", shown as Reviewer, while review_date becomes Review date.
            int iStart = 0;
            if (sFieldName.Substring(0, 3) == "id_")
                iStart = 3;

            string sFirstLetter = sFieldName.Substring(0 + iStart, 1).ToUpper();
            string sFullFieldName = sFirstLetter + sFieldName.Substring(1 + iStart).Replace('_', ' ');

            FENMEROListViewItem oListItem = new FENMEROListViewItem(sFullFieldName);
            oListItem.Checked = bChecked;
            // The raw column name in Tag is what gets saved; the shown text is for display only.
            oListItem.Tag = sFieldName;

            lstSearchFields.Items.Add(oListItem);
        }

        // =============================================================
        private void SaveSearchCriteria()
        {
            if (m_bChanged)
            {
                // Rebuilt from scratch in list order, so an unticked field drops out.
                string sSearchFields = "";
                foreach (FENMEROListViewItem oListItem in lstSearchFields.Items)
                {
                    if (oListItem.Checked)
                    {
                        sSearchFields += oListItem.Tag + ";";
                        // Warn about searching reviewer comments. This use of the warningdialog is inappropriate for PDA, but it works
                        if( oListItem.Tag == "review_comments")
                            MessageBox.Show("Searching reviewer comments can be slow", "Warning");
                    }
                }

                // Ticking and unticking back to the saved set changes nothing here and raises no
                // event.
                if (m_sSearchFields != sSearchFields)
                {
                    m_sSearchFields = sSearchFields;
                    m_oConfig["SRC"] = sSearchFields;

                    // The new list is passed as event data to listeners of SearchCriteria.
                    m_oEventSync.RaiseEvent("SearchCriteria", this, sSearchFields);
                }
            }
        }

        // =============================================================
        private void lstSearchFields_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            m_bChanged = true;
        }
    }
}

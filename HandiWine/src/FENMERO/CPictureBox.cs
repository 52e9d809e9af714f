/*
 * Picture box used as a button's image overlay; clicks go to the linked CButton's DoClickAction,
 * and with no button set they are dropped without raising the base Click event.
 */
using System;
using System.Windows.Forms;

namespace FENMERO
{
    public class CPictureBox : PictureBox
    {
        private CButton oButton;

        // Constructor
        public CPictureBox()
        {
        }

        public CButton Button
        {
            set { oButton = value; }
        }
        protected override void OnClick(EventArgs e)
        {
            if (oButton != null)
            {
                oButton.DoClickAction();
            }
        }
    }
}

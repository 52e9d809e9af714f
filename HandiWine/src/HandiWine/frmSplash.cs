/*
 * Defines a sandy-brown window without a maximize button, showing one centered label saying the
 * database is being verified.
 */
using System.Windows.Forms;
using System.Drawing;

namespace HandiWine
{
    public class frmSplash : System.Windows.Forms.Form
    {
        private Label label1;

        public frmSplash()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// The constructor calls this before the label exists.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label1.Location = new System.Drawing.Point(32, 112);
            this.label1.Size = new System.Drawing.Size(200, 16);
            this.label1.Text = "Verifying Database. Please Wait ...";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;

            this.BackColor = System.Drawing.Color.SandyBrown;
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.Text = "HandiWine";
        }
    }
}

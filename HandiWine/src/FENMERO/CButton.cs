/*
 * A Button that can be read and changed from any thread and can show an embedded bitmap in place
 * of its own face. The thread that constructs it is kept as the owner. On that thread, Visible,
 * Enabled and Text act directly; from any other thread they Invoke the int_ helpers, which copy
 * values through the m_ fields. Setting BitmapName creates a CPictureBox laid over the button with
 * the same bounds, parent, visibility and enabled state. It loads the image from a manifest
 * resource named after SourceModule. OnClick swaps in a pressed image while the click handlers
 * run.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;

namespace FENMERO
{
    public class CButton : Button
    {
        /// <summary>
        /// Prefix of every resource key LoadBitmap builds; images are found only when
        /// "SourceModule.name" matches an embedded resource.
        /// </summary>
        public static string SourceModule = "";
        /// <summary>
        /// Transfer fields: cross-thread getters fill them on the owner thread through Invoke, and
        /// cross-thread setters hand the new value through them.
        /// </summary>
        internal string m_sText;
        internal bool m_bEnabled;
        internal bool m_bVisible;
        private string sBitmapName = "";
        /// <summary>
        /// Created on the first non-empty BitmapName and then kept; it covers the button and
        /// forwards its clicks back here.
        /// </summary>
        private CPictureBox pictureBox = null;
        protected Thread m_oOwnerThread;

        public CButton()
        {
            // Captured so the properties can tell whether a call needs marshalling, which means
            // the button has to be built on its UI thread.
            m_oOwnerThread = Thread.CurrentThread;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public new bool Visible
        {
            get
            {
                if (m_oOwnerThread == Thread.CurrentThread)
                {
                    return base.Visible;
                }
                else
                {
                    // Get from Thread Control
                    base.Invoke(new EventHandler(this.int_GetVisible));
                    // Invoke blocks until int_GetVisible has run on the owner thread, so the field
                    // holds the current value here.
                    return m_bVisible;
                }
            }
            set
            {
                // Stored before the thread check so int_SetVisible reads the new value on either
                // path.
                m_bVisible = value;
                if (m_oOwnerThread == Thread.CurrentThread)
                {
                    int_SetVisible(null, null);
                }
                else
                {
                    base.Invoke(new EventHandler(this.int_SetVisible));
                }
            }
        }

        public new bool Enabled
        {
            get
            {
                if (m_oOwnerThread == Thread.CurrentThread)
                {
                    return base.Enabled;
                }
                else
                {
                    // Get from Thread Control
                    base.Invoke(new EventHandler(this.int_GetEnabled));
                    return m_bEnabled;
                }
            }
            set
            {
                // Same pattern as Visible; int_SetEnabled also hides or shows the button when an
                // image overlay exists.
                m_bEnabled = value;
                if (m_oOwnerThread == Thread.CurrentThread)
                {
                    int_SetEnabled(null, null);
                }
                else
                {
                    base.Invoke(new EventHandler(this.int_SetEnabled));
                }
            }
        }
        public override string Text
        {
            get
            {
                if (m_oOwnerThread == Thread.CurrentThread)
                {
                    return base.Text;
                }
                else
                {
                    // Get Text from Thread Control
                    base.Invoke(new EventHandler(this.int_GetText));
                    return m_sText;
                }
            }
            set
            {
                if (m_oOwnerThread == Thread.CurrentThread)
                {
                    // On the owner thread m_sText is left untouched; it only carries values across
                    // threads.
                    base.Text = value;
                }
                else
                {
                    m_sText = value;
                    base.Invoke(new EventHandler(this.int_SetText));
                }
            }
        }

        /// <summary>
        /// Hides Control.Bounds so the overlay moves with the button; setting Bounds through a
        /// base-class reference skips the overlay.
        /// </summary>
        public new Rectangle Bounds
        {
            get
            {
                return base.Bounds;
            }
            set
            {
                base.Bounds = value;
                if (pictureBox != null)
                {
                    pictureBox.Bounds = value;
                }
            }
        }

        public string BitmapName
        {
            get { return sBitmapName; }
            set
            {
                sBitmapName = value;
                // An empty name creates no overlay. Once one exists, every later name, even an
                // empty one, goes to LoadBitmap, which keeps the current image when no resource
                // matches.
                if (pictureBox == null && sBitmapName != "")
                {
                    pictureBox = new CPictureBox();
                    pictureBox.Bounds = this.Bounds;
                    pictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
                    pictureBox.Button = this;
                    pictureBox.Visible = this.Visible;
                    pictureBox.Enabled = this.Enabled;
                }

                if (pictureBox != null)
                {
                    // With no parent yet, OnParentChanged attaches the overlay once the button is
                    // placed.
                    if (this.Parent != null)
                    {
                        pictureBox.Parent = this.Parent;
                    }
                    LoadBitmap(sBitmapName);
                }
            }
        }

        // Generate a Click Event
        public void DoClickAction()
        {
            // Uses the thread-aware properties; the click goes through only if the button actually
            // took focus.
            if (Enabled && Visible)
            {
                Focus();
                if (Focused)
                {
                    this.OnClick(new System.EventArgs());
                }
            }
        }

        protected override void OnClick(EventArgs e)
        {
            if (pictureBox != null)
            {
                // Show the Down Image
                string sBitmapSave = sBitmapName;
                Image oOldImage = pictureBox.Image;
                // Pressed image name: every '.' becomes "d.", so "ok.bmp" becomes "okd.bmp". If
                // that resource is missing, LoadBitmap fails and the up image stays.
                string sBitmapDown = sBitmapName.Replace(".", "d.");
                
                LoadBitmap(sBitmapDown);
                pictureBox.Refresh();

                // Click handlers run while the pressed image is showing, and they may change
                // BitmapName.
                base.OnClick(e);
                // Restore up image

                if (oOldImage != null)
                {
                    // Reached only when the box held an image before the click. If the handlers
                    // left BitmapName unchanged, the old image object is put back; otherwise the
                    // new name is loaded.
                    Image oDownImage = pictureBox.Image;
                    if (sBitmapSave == sBitmapName)
                    {
                        pictureBox.Image = oOldImage;
                    }
                    else
                    {
                        LoadBitmap(sBitmapName);
                    }
                    // The images taken off the box are freed.
                    if (oDownImage != pictureBox.Image)
                    {
                        // Images no longer on the box are disposed. The checks spare the one still
                        // shown and avoid disposing the same object twice when the pressed image
                        // never loaded and old and down are one image.
                        oDownImage.Dispose();
                    }
                    if (oOldImage != pictureBox.Image && oOldImage != oDownImage)
                    {
                        oOldImage.Dispose();
                    }
                }
            }
            else
            {
                base.OnClick(e);
            }
        }

        protected override void OnParentChanged(EventArgs e)
        {
            if (pictureBox != null && pictureBox.Parent != this.Parent)
            {
                pictureBox.Parent = Parent;
                // Brought to the front so the image covers the button in the new parent.
                pictureBox.BringToFront();
            }
            base.OnParentChanged(e);
        }

        /// <summary>
        /// Returns true only when a resource named SourceModule.sName exists and decodes as a
        /// bitmap; any exception is swallowed and the current image kept, and the stream is closed
        /// in every case.
        /// </summary>
        private bool LoadBitmap(string sName)
        {
            bool ret = false;
            Stream oStream = null;
            try
            {
                string sKey = string.Format("{0}.{1}", SourceModule, sName);
                oStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(sKey);
                if (oStream != null)
                {
                    Bitmap bmp = new Bitmap(oStream);
                    if (bmp != null)
                    {
                        pictureBox.Image = bmp;
                        ret = true;
                    }
                }
            }
            catch { }
            finally
            {
                if (oStream != null)
                {
                    oStream.Close();
                }
            }

            return ret;
        }

        internal void int_GetText(Object sender, EventArgs e)
        {
            m_sText = base.Text;
        }

        internal void int_SetText(Object sender, EventArgs e)
        {
            base.Text = m_sText;
        }

        internal void int_GetEnabled(Object sender, EventArgs e)
        {
            m_bEnabled = base.Enabled;
        }

        internal void int_SetEnabled(Object sender, EventArgs e)
        {
            base.Enabled = m_bEnabled;
            if (pictureBox != null)
            {
                // Runs on the owner thread, so this takes the Visible setter's direct path: with
                // an overlay, disabling also hides the button and its image, and enabling shows
                // them.
                Visible = m_bEnabled; 
                pictureBox.Enabled = m_bEnabled;
            }
        }

        internal void int_GetVisible(Object sender, EventArgs e)
        {
            m_bVisible = base.Visible;
        }

        internal void int_SetVisible(Object sender, EventArgs e)
        {
            base.Visible = m_bVisible;
            if (pictureBox != null)
            {
                pictureBox.Visible = m_bVisible;
            }
        }
    }
}

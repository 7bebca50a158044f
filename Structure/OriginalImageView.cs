/*
 * Shows an image in a modal tool window sized to the image, shrunk proportionally to fit the
 * primary screen's working area, and closed by a click on the image or the window. The form and
 * picture box live in static fields that each ShowDialog call replaces, so MyClick closes
 * whichever form was opened last.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Structure
{
    public static class OriginalImageView
    {
        private static PictureBox _pbImage;
        private static Form _form;

        public static void ShowDialog(Image img)
        {
            // A null image returns without creating any window.
            if (img == null)
                return;

            _form = new Form();
            _form.Size = Size.Empty;

            // _form must be assigned first, because InitializeComponent adds the picture box to it
            // and sets its layout.
            InitializeComponent();

            _pbImage.Image = img;

            // Layout runs before MyResize so the AutoSize picture box has taken the image's size
            // and its Right and Bottom edges are current.
            _form.PerformLayout();
            MyResize();
            _form.StartPosition = FormStartPosition.CenterParent;
            _form.ShowIcon = false;
            _form.ShowInTaskbar = false;
            _form.Cursor = Cursors.Hand;

            _form.ShowDialog();
        }

        private static void LargeImageView_Load(object sender, EventArgs e)
        {
        }

        private static void MyResize()
        {
            _pbImage.SizeMode = PictureBoxSizeMode.AutoSize;
            _pbImage.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            // The wanted client size is the picture box's far edges plus the margins of both the
            // box and the form.
            Size newSize = new Size(_pbImage.Right + _pbImage.Margin.Horizontal + _form.Margin.Horizontal,
                _pbImage.Bottom + _pbImage.Margin.Vertical + _form.Margin.Vertical);
            bool resized = false;

            float orig;

            // When the wanted height exceeds the working area, both sides shrink by the same
            // ratio: a 600x1500 size on a 1000-high area gives a ratio of 0.667 and becomes
            // 400x1000.
            orig = (float)System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height / (float)newSize.Height;
            if (orig < 1.0F)
            {
                newSize.Height = (int)(newSize.Height * orig);
                newSize.Width = (int)( newSize.Width * orig);
                resized = true;
            }
            // Width is checked against the already shrunk size, so a second shrink can apply and
            // the aspect ratio still holds.
            orig = (float)System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width / (float)newSize.Width;
            if (orig < 1.0F)
            {
                newSize.Width = (int)(newSize.Width * orig);
                newSize.Height = (int)(newSize.Height * orig);
                resized = true;
            }
            // Once shrunk, Zoom mode and anchors on all four sides let the box stretch to the
            // smaller client area and scale the image to fit inside it.
            if (resized)
            {
                _pbImage.SizeMode = PictureBoxSizeMode.Zoom;
                _pbImage.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            }
            _form.ClientSize = newSize;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private static void InitializeComponent()
        {
            _pbImage = new PictureBox();
            ((ISupportInitialize)(_pbImage)).BeginInit();
            _form.SuspendLayout();
            //
            // pbImage
            //
            _pbImage.Location = new System.Drawing.Point(12, 12);
            _pbImage.Name = "_pbImage";
            _pbImage.Size = new System.Drawing.Size(114, 73);
            _pbImage.SizeMode = PictureBoxSizeMode.AutoSize;
            _pbImage.TabIndex = 0;
            _pbImage.TabStop = false;
            _pbImage.Click += new EventHandler(MyClick);
            //
            // OriginalImageView
            //
            _form.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            _form.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            _form.ClientSize = new System.Drawing.Size(138, 97);
            _form.Controls.Add(_pbImage);
            _form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            _form.MaximizeBox = false;
            _form.Name = "OriginalImageView";
            _form.Load += new EventHandler(LargeImageView_Load);
            _form.Click += new EventHandler(MyClick);
            ((ISupportInitialize)(_pbImage)).EndInit();
            _form.ResumeLayout(false);
            _form.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Shared by the picture box and the form, so a click anywhere in the window closes it.
        /// </summary>
        private static void MyClick(object sender, EventArgs e)
        {
            _form.Close();
        }

    }
}

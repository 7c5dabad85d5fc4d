/*
 * Popup panel that lists controllers with their state and operating mode under a single group, and
 * draws its own caption, border and close button. The owner calls Clear and Add to rebuild the
 * rows, then Show to place it at the bottom-right of a form. The panel hides itself by removing
 * itself from its parent's Controls, so whether it is visible is judged by whether Parent is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using RobotStudio.API.Internal;
using ValleTia.StudioAppFramework;
using ValleTia.EnvironmentAPI;
using Robotics.Images.RobotStudio;

namespace ValleTia.Controller
{
    [System.ComponentModel.DesignTimeVisibleAttribute(false)]
    class ControllerStatusControl : ContainerControl
    {
        #region Attributes

        /// <summary>
        /// Positioned inside the caption strip and painted from OnPaint.
        /// </summary>
        private readonly InertButton m_closeButton;
        /// <summary>
        /// Only stored here; the status bar pane reads it to decide whether to detach the popup
        /// once all controllers are started.
        /// </summary>
        private bool m_autoClose;

        private readonly ListView m_listView = new ListView();

        #endregion

        #region Methods

        internal ControllerStatusControl()
        {
            // UserPaint lets OnPaint draw the caption and the border itself.
            SetStyle(ControlStyles.UserPaint, true);
            Size = DpiSupport.Adjust(new Size(400, 160));
            // The top padding reserves an 18-pixel strip (scaled for DPI) for the caption, so the
            // docked list starts below it.
            Padding = new Padding(1,DpiSupport.Adjust(18), 0, 1);

            Text = ControllerResource.CONTROLLER_STATUS;

            m_listView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            m_listView.Dock = System.Windows.Forms.DockStyle.Fill;
            Controls.Add(m_listView);
            m_listView.View = System.Windows.Forms.View.Details;
            m_listView.Columns.Add(ControllerResource.CONTROLLER);
            m_listView.Columns[0].Width = DpiSupport.Adjust(150);
            m_listView.Columns.Add(ControllerResource.STATE);
            m_listView.Columns[1].Width = DpiSupport.Adjust(120);
            m_listView.Columns.Add(ControllerResource.MODE);
            m_listView.Columns[2].Width = DpiSupport.Adjust(120);

            m_listView.Groups.Add(new ListViewGroup(ControllerResource.StationControllers));

            // The order of the images matters because Add and the tick handler pick icons by
            // index: 0 is the disconnect icon, 1 the hour glass and 2 the controller cabinet.
            System.Windows.Forms.ImageList images = new System.Windows.Forms.ImageList();
            images.ColorDepth = ColorDepth.Depth32Bit;
            images.ImageSize = DpiSupport.SmallImageSize;
            images.Images.Add(WinFormsImages.Plug_Power_Disconnect_sm);
            images.Images.Add(WinFormsImages.Hour_Glass_sm);
            images.Images.Add(WinFormsImages.Robot_Virtual_Controller_Cabinet_sm);
            m_listView.SmallImageList = images;

            // The close button sits at the right end of the caption, one button size plus spacing
            // in from the right edge and 3 pixels down.
            Bitmap bitmap = new Bitmap(typeof(ControllerStatusControl), "Images.CaptionClose.bmp");
            bitmap.MakeTransparent();
            this.m_closeButton = new InertButton(this,
                new Rectangle(Width - Metrics.MdiButtonSize - Metrics.MdiButtonDist, 3, Metrics.MdiButtonSize, Metrics.MdiButtonSize),
                bitmap, null, true);
            this.m_closeButton.Click += m_closeButton_Click;

            WinFormsThemeHelper.RegisterControl(this);
        }

        private void m_timer_Tick(object sender, EventArgs e)
        {
            // Animate the items
            foreach (ListViewItem item in m_listView.Items)
            {
                // Only tagged items switch icons, swapping between the hour glass and the cabinet
                // on each tick.
                if (item.Tag != null)
                {
                    if (item.ImageIndex == 1)
                    {
                        item.ImageIndex = 2;
                    }
                    else
                    {
                        item.ImageIndex = 1;
                    }
                }
            }
        }

        #endregion

        #region Properties

        internal bool AutoClose
        {
            get
            {
                return this.m_autoClose;
            }
            set
            {
                this.m_autoClose = value;
            }
        }

        #endregion

        #region Public methods



        public void Clear()
        {
            m_listView.Items.Clear();
        }

        public void Add(string name, string state, string mode, bool stationController)
        {
            // The name is cut down to its file-name part, so a full system path shows only its
            // last segment.
            ListViewItem item = new ListViewItem(Path.GetFileName(name));
            // The icon is chosen by comparing against the localized resource strings, so callers
            // must pass exactly those values. Started or restarted gives the cabinet, stopped
            // gives the disconnect icon, and anything else, such as a failure or a transitional
            // state, gives the hour glass.
            if (state == ControllerResource.VCStarted || state == ControllerResource.VCRestarted)
            {
                item.ImageIndex = 2;
            }
            else if (state == ControllerResource.VCStopped)
            {
                item.ImageIndex = 0;
            }
            else
            {
                item.ImageIndex = 1;
            }
            item.SubItems.Add(state);
            item.SubItems.Add(mode);
            // Station controllers go into the single group; all others are left ungrouped.
            item.Group = stationController ? m_listView.Groups[0] : null;
            m_listView.Items.Add(item);
        }
        #endregion
        #region Internal methods

        internal void Show(Form parentForm)
        {
            // Placed flush with the right edge and 20 pixels (scaled for DPI) above the bottom of
            // the parent's client area; the anchor keeps it there when the form is resized.
            this.Location = new Point(parentForm.ClientRectangle.Right - this.Width, parentForm.ClientRectangle.Height - this.Height - DpiSupport.Adjust(20));
            this.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            parentForm.Controls.Add(this);
            // Brings the panel above the form's other child controls.
            BringToFront();
        }
        #endregion

        #region Event handlers

        private void m_closeButton_Click(object sender, System.EventArgs e)
        {
            // Detaching is how the popup closes, and the owner then treats it as hidden.
            this.Parent.Controls.Remove(this);
        }

        #endregion

        #region Overridden methods

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;

            // Draw caption
            Rectangle captionRectangle = ClientRectangle;
            // The caption fills the padded top strip, and its text width leaves 20 scaled pixels
            // for the close button.
            captionRectangle.Height = Padding.Top;
            Draw.DrawWindowCaption(this, graphics, captionRectangle, captionRectangle.Width - DpiSupport.Adjust(20), Text, false);

            // Draw border
            captionRectangle.Height = ClientRectangle.Height - 1;
            graphics.DrawRectangle(
                ThemeColors.BorderPen,
                captionRectangle);

            m_closeButton.OnPaint(graphics);
        }

        #endregion
    }

}

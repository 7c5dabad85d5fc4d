/*
 * A dockable tool window that shows one of two panel controls, VCPanel or VCPanelSmall, chosen by
 * the option "Controller.VIRCPanel". A mode button in the window's menu swaps the control, stores
 * the new choice in that option and hands the current controller to the new control. Init hooks
 * the "ControllerControlPanel" command: it executes with the selected controller or the station's
 * first one, reuses an open window or docks a new one at the right, then assigns the controller.
 */
using System.Windows.Forms;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Environment;
using System.Drawing;


namespace ValleTia.Controller
{
    /// <summary>
    /// Paints only its image at the top-left corner. The base painting is not called, so no
    /// background, border or text is drawn.
    /// </summary>
    internal class TransparentButton : Button
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            Image image = Image;

            if (image == null && ImageList != null)
            {
                // Image is used first; ImageList at ImageIndex is the fallback.
                image = ImageList.Images[this.ImageIndex];
            }

            if (image != null)
            {
                // The image is drawn at its natural size, not scaled to the button.
                e.Graphics.DrawImage(image, 0, 0, image.Width, image.Height);
            }
        }
    }

    public class VCPanelWindow : ToolWindow
    {
        private VCPanelWindow()
            : base("VCPanelWindow")
        {
            SetTabVisibility("Online", false);

            // True selects the full VCPanel with the short caption. Any other value gives
            // VCPanelSmall.
            if ((bool)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Controller.VIRCPanel"))
            {
                Control = new VCPanel();
                Caption = ControllerResource.CONTROL_PANEL_CAPTION_SHORT;
            }
            else // default
            {
                Control = new VCPanelSmall();
                Caption = ControllerResource.CONTROL_PANEL_CAPTION;
            }

            CommandBarButton button = CommandBarButton.FromID("ControllerControlPanelMode");
            Menu.Controls.Add(button);
            button.UpdateCommandUI += new UpdateCommandUIEventHandler(btnMode_UpdateCommandUI);
            button.ExecuteCommand += new ExecuteCommandEventHandler(btnMode_ExecuteCommand);
        }

        /// <summary>
        /// Reads and writes the controller of the hosted control. Any control that is not a VCPanel
        /// is treated as a VCPanelSmall.
        /// </summary>
        RsIrc5Controller Controller
        {
            get
            {
                if (Control is VCPanel)
                {
                    return ((VCPanel)Control).Controller;
                }
                else
                {
                    return ((VCPanelSmall)Control).Controller;
                }
            }
            set
            {
                if (Control is VCPanel)
                {
                    ((VCPanel)Control).Controller = value;
                }
                else
                {
                    ((VCPanelSmall)Control).Controller = value;
                }
            }
        }

        private void btnMode_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = true;
        }

        private void btnMode_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            // The controller is read before Control is replaced, because the getter reads it from
            // the current control.
            RsIrc5Controller Controller = this.Controller;

            Control newControl;

            if (Control is VCPanel)
            {
                newControl = new VCPanelSmall();
                Caption = ControllerResource.CONTROL_PANEL_CAPTION;
                ABB.Robotics.RobotStudio.Options.SetValue("RobotStudio", "Controller.VIRCPanel", false);
            }
            else
            {
                newControl = new VCPanel();
                Caption = ControllerResource.CONTROL_PANEL_CAPTION_SHORT;
                ABB.Robotics.RobotStudio.Options.SetValue("RobotStudio", "Controller.VIRCPanel", true);
            }

            // The size the new control has when constructed becomes the window's preferred size.
            Size size = newControl.Size;
            Control = newControl;
            this.Controller = Controller;
            PreferredSize = size;
        }

        /// <summary>
        /// Called once from AddinMain, and it only attaches handlers.
        /// </summary>
        public static void Init()
        {                        
            CommandBarButton button = CommandBarButton.FromID("ControllerControlPanel");
            button.UpdateCommandUI += new UpdateCommandUIEventHandler(cmd_UpdateCommandUI);
            button.ExecuteCommand += new ExecuteCommandEventHandler(cmd_ExecuteCommand);
        }

        private static void cmd_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            Station station = Project.ActiveProject as Station;
            // Enabled only when the active project is a station with at least one controller.
            e.Enabled = (station != null && station.Irc5Controllers.Count > 0);
        }

        private static void cmd_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            RsIrc5Controller Controller = VcUtils.GetSelectedController();

            if (Controller == null)
            {
                Station station = Project.ActiveProject as Station;
                // With no selected controller, the first controller of the station is used.
                // Otherwise nothing opens.
                if (station != null && station.Irc5Controllers.Count > 0)
                {
                    Controller = station.Irc5Controllers[0];
                }
                else
                {
                    return;
                }
            }

            VCPanelWindow window = null;
            // Only the first open VCPanelWindow found is reused; it is shown and made the active
            // tab.
            foreach (Window w in UIEnvironment.Windows)
            {
                if (w is VCPanelWindow)
                {
                    window = (VCPanelWindow)w;
                    window.Visible = true;
                    window.ActiveTab = true;
                    break;
                }
            }

            if (window == null)
            {
                window = new VCPanelWindow();
                UIEnvironment.Windows.AddDocked(window, DockStyle.Right);
            }

            // Assigned last so a reused window and a new one both switch to this controller.
            window.Controller = Controller;
        }
    }
}

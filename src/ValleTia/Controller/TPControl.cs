/*
 * Shows a teach pendant view for one controller. TPInstruction events from the virtual controller
 * helper are sorted by type. Print and erase instructions go to the shared first tab. Read
 * requests get a per-task tab holding a TPRead or TPMsgBox control. Close events remove that tab.
 * When a device control raises TPComplete, or an unsupported read is answered at once, the reply
 * goes back through the helper, any message is logged, and the task's tab is closed. Every lookup
 * is keyed by the task name taken from the event's url.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using Interop.LgVCHelper;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using System.Drawing;


namespace ValleTia.Controller
{
    /// <summary>
    /// Responsible for presenting and managing TPInstructions/TPComplete from/to a controller.
    /// </summary>

    internal class TPControl : UserControl
    {
        RsIrc5Controller ctrl = null; //The server/controller we are active on
        LgVCHelper _vch; // the virtual controller helper required to be active on to process TP instructions
        /// <summary>
        /// Keyed by the task name from GetTask. Lists are created lazily by Messages.
        /// </summary>
        Dictionary<string, List<string>> messages = new Dictionary<string, List<string>>(); // Holds message output per task

        private IContainer components = null;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private ListBox listBox1;
        private FlowLayoutPanel flowLayoutPanel1;
        private Button buttonClear;

        /// <summary>
        /// Creates a new instance
        /// </summary>
        public TPControl()
        {
            InitializeComponent();
            this.Dock = DockStyle.Fill;
            this.SetStyle(ControlStyles.DoubleBuffer, true);

            // Colours come from the application's named theme colours, replacing the designer
            // defaults.
            flowLayoutPanel1.BackColor = Colors.GetColor("Form_DisabledControlPen");
            listBox1.ForeColor = Colors.GetColor("Form_ControlText");
            listBox1.BackColor = Colors.GetColor("Form_ControlFill");
            this.BackColor = Colors.GetColor("Form_ControlPanelFill");
        }

        /// <summary>
        /// Creates an instance that handles the TP instructions of the controller's virtual
        /// controller helper
        /// </summary>
        public TPControl(RsIrc5Controller ctrl)
            : this()
        {
            this.ctrl = ctrl;
            _vch = (LgVCHelper)StationVCManager.GetVCHelper(ctrl);
            // With no helper the control shows nothing but still works as an empty view.
            if (_vch != null)
                _vch.TPInstruction += TPControl_TPInstruction;
        }

        void TPControl_TPInstruction(TPEventType type, string instruction, string args, string url)
        {
            TabPage page = null;

            if (type == TPEventType.TP_INSTRUCTION)
            {
                // Print information/send back to caller
                page = tabControl1.TabPages[0];

                switch (instruction)
                {
                    case "TPPrint":
                        AddMessage(url, args);
                        break;

                    case "TPErase":
                        listBox1.Items.Clear();
                        // Clearing the dictionary drops its entries. A list already handed to an
                        // open TPRead keeps its contents, and later prints for that task go to a
                        // new list.
                        messages.Clear();
                        break;

                    default:
                        this.AddMessage(url, string.Format(ControllerResource.TP_NOT_SUPPORTED, instruction));
                        break;

                }
            }
            else if (type == TPEventType.TP_READ)
            {
                TPBase deviceControl = null;
                switch (instruction)
                {
                    //read data event from client, create control to handle message
                    case "TPReadFK":
                    case "TPReadNum":
                        // TPRead receives the task's live message list, so it shares the list with
                        // AddMessage.
                        deviceControl = new TPRead(url, args, instruction, Messages(url));
                        break;

                    case "IMessageBox":
                    case "INumEntry":
                    case "IAlphaEntry":
                    case "IListView":
                        deviceControl = new TPMsgBox(url, args, instruction);                        
                        break;

                    case "UIShow":
                        this.AddMessage(url, string.Format(ControllerResource.TP_NOT_SUPPORTED, instruction));

                        // Unsupported UI instructions are answered at once with the pair Status/0,
                        // so the waiting RAPID task is not left blocked.
                        this.TPBase_TPComplete(null, new TPCompleteEventArgs(url, null, "Status", "0"));    
                        break;


                    default:
                        this.AddMessage(url, string.Format(ControllerResource.TP_NOT_SUPPORTED, instruction));

                        // Other unknown read instructions are answered at once with the pair
                        // Result/0. ClosePage then does nothing, because no tab exists for them.
                        this.TPBase_TPComplete(null, new TPCompleteEventArgs(url, null, "Result", "0"));
                        break;

                }

                // special for device controls
                if (deviceControl != null)
                {
                    deviceControl.Dock = DockStyle.Fill;
                    deviceControl.TPComplete += new EventHandler<TPCompleteEventArgs>(TPBase_TPComplete);
                    page = this.GetPage(url, true);
                    // A task has at most one tab, so a new read request replaces whatever device
                    // control that task's tab held.
                    page.Controls.Clear();
                    page.Controls.Add(deviceControl);
                }
            }
            //close the device control, triggering cleanup
            else if (type == TPEventType.TP_CLOSE)
            {
                ClosePage(url);
            }

            // Only TP_INSTRUCTION and read requests that created a device control set page.
            // Immediately answered reads and close events leave page null.
            if (page != null)
            {
                tabControl1.SelectedTab = page;
                // activate the TP window
                ToolWindow toolWindow = (ToolWindow)UIEnvironment.Windows[this];
                if (toolWindow != null) toolWindow.ActiveTab = true;                
            }
        }

        List<string> Messages(string url)
        {
            string task = GetTask(url);
            if (!messages.ContainsKey(task))
                messages.Add(task, new List<string>());
            return messages[task];
        }


        //When a TPComplete message arrives from user
        void TPBase_TPComplete(object sender, TPCompleteEventArgs e)
        {
            //send reply to client that are waiting
            try
            {
                // The reply is sent even if the helper or client is gone. Any exception is
                // swallowed so that the message logging and tab cleanup below still run.
                StationVCManager.GetVCHelper(ctrl).TPComplete(e.Url, e.ArgValues);
            }
            catch (Exception)
            {
                // the client may have stopped waiting or something else happened...
                // not much we can do anyway...
            }
            //if a message was created here, insert into printed output
            if (!String.IsNullOrEmpty(e.Msg))
                AddMessage(e.Url, e.Msg);

            //clean up the handling device
            ClosePage(e.Url);
        }

        void AddMessage(string url, string msg)
        {
            string task = GetTask(url);
            // Setting TopIndex to the new item's index scrolls the list so the latest line is
            // visible.
            listBox1.TopIndex = listBox1.Items.Add(task + " -> " + msg);
            Messages(url).Add(msg);                
        }

        void ClosePage(string url)
        {
            // A missing tab is not an error, because the instruction may have been answered
            // without one.
            TabPage page = GetPage(url, false);
            if (page == null) return;

            foreach (TPBase deviceControl in page.Controls)
            {
                // Unsubscribing releases the device control's reference to this handler before the
                // tab is dropped.
                deviceControl.TPComplete -= new EventHandler<TPCompleteEventArgs>(TPBase_TPComplete);
            }
            page.Controls.Clear();
            tabControl1.TabPages.Remove(page);
        }

        TabPage GetPage(string url, bool create)
        {
            string task = GetTask(url);
            foreach (TabPage page in tabControl1.TabPages)
            {
                // Tabs are matched by their text, which is the task name given to them when
                // created.
                if (page.Text == task)
                    return page;
            }
            if (create)
            {
                TabPage newPage = new TabPage(task);
                newPage.Padding = new Padding(2);
                tabControl1.TabPages.Add(newPage);
                return newPage;
            }
            return null;
        }

        string GetTask(string url)
        {
            // The task is the fourth '/'-separated segment. For example, "a/b/c/T_ROB1/x" gives
            // T_ROB1. A url with fewer than four segments throws IndexOutOfRangeException.
            string[] parts = url.Split('/');
            return parts[3];
        }


   
        /// <summary>
        /// Get the virtual controller that this user control is active on
        /// </summary>
        public RsIrc5Controller Controller
        {
            get { return this.ctrl; }
        }


        #region Button event handling

        private void buttonClear_Click(object sender, EventArgs e)
        {
            listBox1.Items.Clear();
            messages.Clear();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }       

        #region Component Designer generated code

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TPControl));
            this.tabControl1 = new TabControl();
            this.tabPage1 = new TabPage();
            this.listBox1 = new ListBox();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.buttonClear = new Button();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.listBox1);
            this.tabPage1.Controls.Add(this.flowLayoutPanel1);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            // 
            // listBox1
            // 
            this.listBox1.BackColor = Color.White;
            this.listBox1.BorderStyle = BorderStyle.None;
            resources.ApplyResources(this.listBox1, "listBox1");
            this.listBox1.ForeColor = Color.Black;
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Name = "listBox1";
            this.listBox1.SelectionMode = SelectionMode.None;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.BackColor = Color.Silver;
            this.flowLayoutPanel1.Controls.Add(this.buttonClear);
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // buttonClear
            // 
            this.buttonClear.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.buttonClear, "buttonClear");
            this.buttonClear.Name = "buttonClear";
            this.buttonClear.UseVisualStyleBackColor = true;
            this.buttonClear.Click += new EventHandler(this.buttonClear_Click);
            // 
            // TPControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.MinimumSize = new Size(450, 160);
            this.Name = "TPControl";
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}

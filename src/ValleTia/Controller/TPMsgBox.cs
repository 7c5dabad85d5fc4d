using System;
using System.Windows.Forms;

namespace ValleTia.Controller
{
    /// <summary>
    /// Answers the dialog instructions IMessageBox, INumEntry, IAlphaEntry and IListView of a task.
    /// The header (argument "header") and message ("message") are shown; the answer is sent as
    /// "Result": the 1-based number of the button pressed ("buttons", names separated by ';', one
    /// OK button when missing), the number or text entered ("initvalue" or "initstring" fills the
    /// entry), or the 1-based number of the list item chosen ("listitems", separated by ';').
    /// </summary>
    internal class TPMsgBox : TPBase
    {
        private readonly Label labelHeader = new Label();
        private readonly Label labelMessage = new Label();
        private readonly FlowLayoutPanel panelAnswer = new FlowLayoutPanel();
        private TextBox textBoxEntry;
        private ListBox listBoxItems;

        public TPMsgBox(string url, string argList, string type)
            : base(url, argList, type)
        {
            labelHeader.Dock = DockStyle.Top;
            labelHeader.AutoSize = true;
            labelHeader.Font = new System.Drawing.Font(labelHeader.Font, System.Drawing.FontStyle.Bold);
            labelHeader.Text = args["header"] ?? string.Empty;

            labelMessage.Dock = DockStyle.Top;
            labelMessage.AutoSize = true;
            labelMessage.Text = args["message"] ?? string.Empty;

            panelAnswer.Dock = DockStyle.Bottom;
            panelAnswer.AutoSize = true;

            switch (type)
            {
                case "INumEntry":
                case "IAlphaEntry":
                    textBoxEntry = new TextBox() { Width = 200 };
                    textBoxEntry.Text = (type == "INumEntry" ? args["initvalue"] : args["initstring"]) ?? string.Empty;
                    panelAnswer.Controls.Add(textBoxEntry);
                    AddButton(ControllerResource.Ok, 1);
                    break;

                case "IListView":
                    listBoxItems = new ListBox() { Dock = DockStyle.Fill };
                    listBoxItems.Items.AddRange((args["listitems"] ?? string.Empty).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                    AddButton(ControllerResource.Ok, 1);
                    break;

                default:
                    string[] buttons = (args["buttons"] ?? string.Empty).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if (buttons.Length == 0)
                        buttons = new string[] { ControllerResource.Ok };
                    for (int i = 0; i < buttons.Length; i++)
                        AddButton(buttons[i], i + 1);
                    break;
            }

            if (listBoxItems != null)
                Controls.Add(listBoxItems);
            Controls.Add(labelMessage);
            Controls.Add(labelHeader);
            Controls.Add(panelAnswer);
        }

        void AddButton(string text, int number)
        {
            Button button = new Button() { Text = text, AutoSize = true, Tag = number };
            button.Click += new EventHandler(button_Click);
            panelAnswer.Controls.Add(button);
        }

        /// <summary>
        /// An entry or list answer is sent only when valid: a number for INumEntry, a chosen item
        /// for IListView. Otherwise the prompt stays open.
        /// </summary>
        void button_Click(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            string result;
            if (type == "INumEntry")
            {
                double value;
                if (!double.TryParse(textBoxEntry.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out value))
                    return;
                result = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (type == "IAlphaEntry")
            {
                result = textBoxEntry.Text;
            }
            else if (type == "IListView")
            {
                if (listBoxItems.SelectedIndex < 0)
                    return;
                result = (listBoxItems.SelectedIndex + 1).ToString();
            }
            else
            {
                result = ((int)button.Tag).ToString();
            }
            OnTPComplete(new TPCompleteEventArgs(url, null, "Result", result));
        }
    }
}

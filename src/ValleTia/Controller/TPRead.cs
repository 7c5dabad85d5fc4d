using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ValleTia.Controller
{
    /// <summary>
    /// Answers a TPReadFK or TPReadNum of a task. The task's printed lines are shown above the
    /// prompt text (argument "text"). TPReadFK offers one button per function key argument
    /// "fk1" to "fk5" that has a text and answers the key number; TPReadNum answers the number
    /// typed. The answer is sent as "Result".
    /// </summary>
    internal class TPRead : TPBase
    {
        private readonly ListBox listBoxMessages = new ListBox();
        private readonly Label labelText = new Label();
        private readonly FlowLayoutPanel panelAnswer = new FlowLayoutPanel();
        private TextBox textBoxNum;

        public TPRead(string url, string argList, string type, List<string> messages)
            : base(url, argList, type)
        {
            listBoxMessages.Dock = DockStyle.Fill;
            listBoxMessages.SelectionMode = SelectionMode.None;
            listBoxMessages.Items.AddRange(messages.ToArray());
            if (listBoxMessages.Items.Count > 0)
                listBoxMessages.TopIndex = listBoxMessages.Items.Count - 1;

            labelText.Dock = DockStyle.Bottom;
            labelText.AutoSize = true;
            labelText.Text = args["text"] ?? string.Empty;

            panelAnswer.Dock = DockStyle.Bottom;
            panelAnswer.AutoSize = true;
            if (type == "TPReadFK")
            {
                for (int key = 1; key <= 5; key++)
                {
                    string keyText = args["fk" + key];
                    if (string.IsNullOrEmpty(keyText))
                        continue;
                    Button button = new Button() { Text = keyText, AutoSize = true, Tag = key };
                    button.Click += new EventHandler(buttonKey_Click);
                    panelAnswer.Controls.Add(button);
                }
            }
            else
            {
                textBoxNum = new TextBox() { Width = 120 };
                Button buttonOK = new Button() { Text = ControllerResource.Ok, AutoSize = true };
                buttonOK.Click += new EventHandler(buttonOK_Click);
                panelAnswer.Controls.Add(textBoxNum);
                panelAnswer.Controls.Add(buttonOK);
            }

            Controls.Add(listBoxMessages);
            Controls.Add(labelText);
            Controls.Add(panelAnswer);
        }

        void buttonKey_Click(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            OnTPComplete(new TPCompleteEventArgs(url, button.Text, "Result", ((int)button.Tag).ToString()));
        }

        /// <summary>
        /// Only a number is sent; other text leaves the prompt open.
        /// </summary>
        void buttonOK_Click(object sender, EventArgs e)
        {
            double value;
            if (!double.TryParse(textBoxNum.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out value))
                return;
            OnTPComplete(new TPCompleteEventArgs(url, textBoxNum.Text, "Result", value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }
    }
}

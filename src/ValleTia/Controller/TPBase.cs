/*
 * Base for the prompt controls: the constructor splits the argument list into args, a subclass
 * builds its controls from args and type, and it sends the answer through OnTPComplete, which
 * raises TPComplete.
 */
using System;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Resources;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.GUISupport;
using System.Runtime.Remoting;
using MessageBox = System.Windows.Forms.MessageBox;
using RobotStudio.API.Internal;
using ValleTia.RapidCommands;
using System.CodeDom;
using System.Xml.Serialization;
using Interop.UiControllerSystem;

namespace ValleTia.Controller
{
    internal class TPCompleteEventArgs : System.EventArgs
    {
        /// <summary>
        /// Url is the prompt's own url; Msg may be null, and ArgValues carries the answer in pairs
        /// such as "Result", "2".
        /// </summary>
        public string Url, Msg;
        public string[] ArgValues;
        public TPCompleteEventArgs(string url, string msg, params string[] argValues)
        {
            Url = url;
            Msg = msg;
            ArgValues = argValues;
        }
    }

    internal class TPBase : System.Windows.Forms.UserControl
    {
        protected string url = null;
        protected string type;
        /// <summary>
        /// StringDictionary keys are case-insensitive, so a lookup such as args["header"] also
        /// finds "Header".
        /// </summary>
        protected StringDictionary args = new StringDictionary();

        public TPBase() { }
        public TPBase(string url, string argList, string type)
        {
            this.url = url;
            this.type = type;

            // Example: `header="Hi"|buttons=Yes;No` gives header = Hi and buttons = Yes;No. A part
            // without '=' is skipped. Only the first '=' splits, so a value may itself contain
            // '='. A name given twice makes Add throw.
            foreach (string s in argList.Split('|'))
            {
                string[] vals = s.Split(new char[] { '=' }, 2);
                if (vals.Length == 2)
                {
                    args.Add(vals[0], vals[1].Trim(new char[] { '\"' }));
                }
            }
        }

        public event EventHandler<TPCompleteEventArgs> TPComplete;
        protected void OnTPComplete(TPCompleteEventArgs e)
        {
            TPComplete(this, e);
        }
    }
}

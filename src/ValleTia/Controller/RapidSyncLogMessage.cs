/*
 * Wraps a batch of synchronization log messages in one "Rapid" log entry and renders them as a
 * small HTML page. Each message becomes one line: an optional bold severity tag, then localized
 * text filled with the message's string arguments.
 */
using System;
using System.Text;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using CR = ValleTia.Controller.ControllerResource;

namespace ValleTia.Controller {
	/// <summary>
	/// Represents a log message related to synchronization of RAPID-based objects.
	/// </summary>
	public class RapidSyncLogMessage : LogMessage {
		private readonly SyncLogMessage[] m_messages;

		internal RapidSyncLogMessage(string title, SyncLogMessage[] messages, LogMessageSeverity severity) : base(title, "Rapid", severity) {
			this.m_messages = messages;
		}

		internal string GetHTML() {
			var builder = new StringBuilder();

			foreach (var message in this.m_messages) {
				// The resource key comes from the enum member name for the Id, so an undefined Id
				// gives a null name and a key of just "SYNCLOGMSG_". IdentifierTooLong is
				// redirected to its "2" variant.
				var resId = string.Format("SYNCLOGMSG_{0}", Enum.GetName(typeof(SyncLogMessageId), message.Id));
				if (message.Id == (int)SyncLogMessageId.IdentifierTooLong)
					resId = "SYNCLOGMSG_IdentifierTooLong2";

				var resMessage = CR.ResourceManager.GetString(resId);
				var args = new string[message.StringArguments.Count];
				message.StringArguments.CopyTo(args, 0);

				// Any severity other than the three listed leaves this empty, so no bold prefix is
				// written for it.
				var severity = string.Empty;
				switch (message.Severity) {
					case SyncLogMessageSeverity.Error:
						severity = CR.ERROR; break;
					case SyncLogMessageSeverity.FatalError:
						severity = CR.SYNCLOG_SEVERITY_FATAL_ERROR; break;
					case SyncLogMessageSeverity.Warning:
						severity = CR.SYNCLOG_SEVERITY_WARNING; break;
				}

				if (severity.Length > 0)
					builder.AppendFormat("<b>[{0}]</b> ", severity);

				// A missing resource drops the text, but the break below is still appended, so
				// each message still yields one line.
				if (!string.IsNullOrEmpty(resMessage))
					builder.AppendFormat(resMessage, args);

				builder.Append("<BR>");
				builder.Append(Environment.NewLine);
			}

			return string.Format("<HTML><BODY>{0}</BODY></HTML>", builder.ToString());
		}
		/// <summary>
		/// Gets a value indicating if this log message can be activated (i.e double-clicked or
		/// pressing enter) in the Output Window.
		/// </summary>
		public override bool CanActivate {
			get {
				// Activation is offered only when there is at least one message.
				return this.m_messages.Length > 0;
			}
		}
	}
}

// Stand-in for the host program's API: the developer log.
using System.Collections.Generic;
using ABB.Robotics.RobotStudio;

namespace RobotStudio
{
	public static class InternalLogger
	{
		/// <summary>The developer messages, in order.</summary>
		public static List<LogMessage> Messages { get; } = new List<LogMessage>();

		public static void AddDeveloperMessage(string text, LogMessageSeverity severity)
		{
			Messages.Add(new LogMessage(text, severity));
		}
	}
}

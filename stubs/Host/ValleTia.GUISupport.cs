// Stand-in for the host program's API: application settings, dialogs, message boxes, progress pane and a few station types.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.UI.Controller;

namespace ValleTia.GUISupport
{
	public static class AppConfiguration
	{
		private static readonly string Root = Path.Combine(Path.GetTempPath(), "HostStandIn");

		public static string ApplicationName { get; set; } = "Host";

		/// <summary>The edition running; the basic level unless set.</summary>
		public static FeatureLevel FeatureLevel { get; set; } = FeatureLevel.Basic;

		/// <summary>The host's installed libraries: Data/Libraries beside the assemblies (stubs/Host/Data/Libraries).</summary>
		public static string ABBLibraryDirectory { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Libraries");
		/// <summary>The host's data folder: Data beside the assemblies (stubs/Host/Data).</summary>
		public static string DataDirectory { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
		public static string UserRobotStudioDirectory { get; set; } = Path.Combine(Root, "User");
		public static string UserProjectDirectory { get; set; } = Path.Combine(Root, "User", "Projects");
		public static string UserSystemsDirectory { get; set; } = Path.Combine(Root, "User", "Systems");

		/// <summary>The file in the current UI culture's sub-folder of its folder if that exists, else the file itself.</summary>
		public static string FindLocalizedFile(string fileName) =>
			FindLocalizedFile(Path.GetDirectoryName(fileName), Path.GetFileName(fileName));

		public static string FindLocalizedFile(string directory, string fileName)
		{
			var localized = Path.Combine(directory ?? string.Empty, CultureInfo.CurrentUICulture.Name, fileName);
			return File.Exists(localized) ? localized : Path.Combine(directory ?? string.Empty, fileName);
		}

		/// <summary>The user's folder for that kind of document, created when create is set.</summary>
		public static string GetDocumentFolder(FolderType folderType, bool create)
		{
			var folder = folderType == FolderType.Systems ? UserSystemsDirectory : Path.Combine(UserRobotStudioDirectory, "Virtual Systems");
			if (create)
				Directory.CreateDirectory(folder);
			return folder;
		}
	}

	public class CommonException : Exception
	{
		public CommonException(string message) : base(message) { }
	}

	/// <summary>
	/// Stands in for the user at the host's dialogs and message boxes: each one shown is recorded in Shown,
	/// and its answer is taken from Answers (file dialogs: from FileNames); with nothing queued the dialog is dismissed.
	/// </summary>
	public static class HostDialogs
	{
		public static List<string> Shown { get; } = new List<string>();
		public static Queue<DialogResult> Answers { get; } = new Queue<DialogResult>();
		public static Queue<string> FileNames { get; } = new Queue<string>();

		/// <summary>What the user does on the next dialog page (DialogBox) before answering: each page shown takes the next one.</summary>
		public static Queue<Action<Control>> PageInput { get; } = new Queue<Action<Control>>();

		/// <summary>The plug-in also shows the framework's own modal message boxes (MessageBox.Show): they are answered the same way, from the
		/// message loop's idle time, or (Mono raises no idle time while Application.DoEvents runs) from the box's own message loop.</summary>
		static HostDialogs()
		{
			Application.Idle += AnswerMessageBoxes;
			Application.AddMessageFilter(new MessageBoxAnswers());
		}

		sealed class MessageBoxAnswers : IMessageFilter
		{
			public bool PreFilterMessage(ref Message m)
			{
				AnswerMessageBoxes(null, EventArgs.Empty);
				return false;
			}
		}

		static void AnswerMessageBoxes(object sender, EventArgs e)
		{
			foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.DialogResult == DialogResult.None && f.GetType().Name == "MessageBoxForm").ToList())
			{
				const BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
				var text = box.GetType().GetField("msgbox_text", field)?.GetValue(box) as string;
				var buttons = box.GetType().GetField("msgbox_buttons", field)?.GetValue(box) as MessageBoxButtons? ?? MessageBoxButtons.OK;
				var dismissed = buttons == MessageBoxButtons.OK ? DialogResult.OK : buttons == MessageBoxButtons.YesNo ? DialogResult.No : DialogResult.Cancel;
				box.DialogResult = Answer("MessageBox", text, dismissed);
			}
		}

		public static DialogResult Answer(string kind, string text, DialogResult dismissed)
		{
			Shown.Add(kind + ": " + text);
			return Answers.Count > 0 ? Answers.Dequeue() : dismissed;
		}
	}

	/// <summary>Shows a page in a dialog with OK and Cancel. On OK an IDialogPage is applied (a page that cannot apply gives Cancel), a ListSystemsCtrl takes the system picked (next of HostDialogs.FileNames) and its ApplyFunc is started (ApplyTask).</summary>
	public static class DialogBox
	{
		/// <summary>The apply work started by the last OK, if any.</summary>
		public static Task ApplyTask { get; private set; }

		public static DialogResult Show(Control page) => Show(null, page, page.Text);

		public static DialogResult Show(IWin32Window owner, Control page) => Show(owner, page, page.Text);

		public static DialogResult Show(Control page, string caption) => Show(null, page, caption);

		private static DialogResult Show(IWin32Window owner, Control page, string caption)
		{
			if (page is IDialogPage dialogPage)
				caption = dialogPage.Caption;
			else if (page is ListSystemsCtrl systems)
				caption = systems.Caption;
			if (HostDialogs.PageInput.Count > 0)
				HostDialogs.PageInput.Dequeue()(page);
			var result = HostDialogs.Answer("Dialog", caption, DialogResult.Cancel);
			if (result != DialogResult.OK)
				return result;
			if (page is IDialogPage p && (!p.CanApply || !p.Apply()))
				return DialogResult.Cancel;
			// The system the user picked in the list: the next queued file name, if any.
			if (page is ListSystemsCtrl picked && HostDialogs.FileNames.Count > 0)
				picked.SelectedSystem = HostDialogs.FileNames.Dequeue();
			if (page is ListSystemsCtrl list && list.ApplyFunc != null)
				ApplyTask = list.ApplyFunc();
			return result;
		}
	}

	public enum FolderType
	{
		Systems, VirtualSystems
	}

	/// <summary>A page shown by DialogBox.</summary>
	public interface IDialogPage
	{
		string Caption { get; }
		Bitmap Icon { get; }
		bool CanApply { get; }
		bool Apply();
		event EventHandler CanApplyChanged;
		event EventHandler Activated;
	}

	public enum JointType
	{
		Angular, Linear, External,
		/// <summary>A rotational joint is an angular one.</summary>
		Rotational = Angular
	}

	public static class Messages
	{
		public static void MessageBoxError(string text) => HostDialogs.Answer("Error", text, DialogResult.OK);
		public static void MessageBoxInformation(string text) => HostDialogs.Answer("Information", text, DialogResult.OK);
		public static DialogResult MessageBoxQuestion(string text) => HostDialogs.Answer("Question", text, DialogResult.No);
		public static DialogResult MessageBoxWarningYesNo(string text) => HostDialogs.Answer("Warning", text, DialogResult.No);
	}

	/// <summary>The status bar's progress bar: its state, and a History of every change.</summary>
	public static class ProgressPane
	{
		public static bool Visible { get; private set; }
		public static bool Marquee { get; private set; }
		public static string Text { get; private set; }
		public static double Progress { get; private set; }
		public static List<string> History { get; } = new List<string>();

		public static void SetupProgressBar(string text, bool marquee)
		{
			Visible = true;
			Marquee = marquee;
			Text = text;
			Progress = 0;
			History.Add("Setup: " + text + (marquee ? " (marquee)" : string.Empty));
		}

		/// <summary>Progress from 0 to 1.</summary>
		public static void OnProgress(double progress)
		{
			Progress = progress;
			History.Add("Progress: " + progress.ToString("0.###", CultureInfo.InvariantCulture));
		}

		public static void SetText(string text)
		{
			Text = text;
			History.Add("Text: " + text);
		}

		public static void RemoveProgressBar()
		{
			Visible = false;
			History.Add("Removed");
		}
	}

	public enum ProjectFileTypes
	{
		Library, Libraries, RobotStudioStationPackedFiles
	}

	public class RsRobTarget : RsDataDeclaration
	{
		public RsRobTarget()
		{
			DataType = "robtarget";
		}

		public bool IsInline { get; set; }
		public ConfigurationStatus ConfigurationStatus { get; set; }
	}

	/// <summary>A file dialog: the file name comes from HostDialogs.FileNames (none queued: Cancel).</summary>
	public class ShellFileDialog
	{
		public string Title { get; set; }
		public string FileName { get; set; }
		public string InitialDirectory { get; set; }
		public string DefaultFileName { get; set; }
		public bool MultiSelect { get; set; }

		public DialogResult ShowDialog(IWin32Window owner)
		{
			HostDialogs.Shown.Add("File: " + Title);
			if (HostDialogs.FileNames.Count == 0)
				return DialogResult.Cancel;
			FileName = HostDialogs.FileNames.Dequeue();
			return DialogResult.OK;
		}
	}

	public class ShellOpenFileDialog : ShellFileDialog
	{
		public string Filter { get; private set; }
		public List<string> Places { get; } = new List<string>();

		public void SetFilter(string filter) => Filter = filter;
		public void AddPlaces(params string[] places) => Places.AddRange(places);
	}

	/// <summary>Opens station files of one kind.</summary>
	public class ShellOpenProjectDialog : ShellFileDialog
	{
		public ShellOpenProjectDialog(ProjectFileTypes fileType)
		{
			FileType = fileType;
		}

		public ProjectFileTypes FileType { get; }
	}

	public static class ShellTaskDialog
	{
		public static void ShowErrorMessage(string text) => HostDialogs.Answer("Error", text, DialogResult.OK);
		public static void ShowInfoMessage(string text) => HostDialogs.Answer("Information", text, DialogResult.OK);
		public static DialogResult ShowQuestionYesNo(string text) => HostDialogs.Answer("Question", text, DialogResult.No);
		public static DialogResult ShowQuestionYesNoCancel(string text) => HostDialogs.Answer("Question", text, DialogResult.Cancel);

		public static DialogResult ShowMessage(string text, MessageBoxButtons buttons, MessageBoxIcon icon) =>
			ShowMessage(text, AppConfiguration.ApplicationName, buttons, icon);

		public static DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			var dismissed = buttons == MessageBoxButtons.OK ? DialogResult.OK : buttons == MessageBoxButtons.YesNo ? DialogResult.No : DialogResult.Cancel;
			return HostDialogs.Answer(icon + " (" + caption + ")", text, dismissed);
		}
	}

	public static class TaskHelper
	{
		/// <summary>The mechanism that carries each task's task frame (set when a task frame is attached).</summary>
		public static Dictionary<RsTask, Mechanism> TaskFrameMechanisms { get; } = new Dictionary<RsTask, Mechanism>();

		public static Mechanism GetMechanismMovingTaskFrame(RsTask task) =>
			task != null && TaskFrameMechanisms.TryGetValue(task, out var mechanism) ? mechanism : null;
	}
}

// Stand-in for the host program's API: the "new virtual controller" control (its assembly is named by the plug-in's XAML).
// It asks for a system name and folder and creates the system folder.
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Controls;
using ABB.Robotics.RobotStudio;

namespace RobotStudio.UI.Controller
{
	public class CreateVcCtrl : UserControl, INotifyPropertyChanged
	{
		public CreateVcCtrl()
		{
			LocationModel.PropertyChanged += (s, e) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsInputOk)));
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public VcLocationModel LocationModel { get; } = new VcLocationModel();

		/// <summary>Whether the new system starts from a template (true) or empty.</summary>
		public bool IsTemplateChecked { get; set; } = true;

		public bool IsInputOk => !string.IsNullOrWhiteSpace(LocationModel.Folder) && !string.IsNullOrWhiteSpace(LocationModel.SystemName)
			&& LocationModel.SystemName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;

		public void Init()
		{
			LocationModel.SystemName = null;
		}

		/// <summary>Creates the system folder and returns its path; null when the input is not complete.</summary>
		public Task<string> CreateController()
		{
			if (!IsInputOk)
			{
				return Task.FromResult<string>(null);
			}
			string path = Path.Combine(LocationModel.Folder, LocationModel.SystemName);
			if (Directory.Exists(path))
			{
				throw new IOException("A system already exists at " + path);
			}
			Directory.CreateDirectory(path);
			return Task.FromResult(path);
		}

		public static void HandleVcCreationException(Exception ex)
		{
			Logger.AddMessage(new LogMessage(ex.Message, LogMessageSeverity.Error));
		}
	}

	/// <summary>Where the new system goes: a parent folder and a system name.</summary>
	public class VcLocationModel : INotifyPropertyChanged
	{
		private string _folder;
		private string _systemName;

		public event PropertyChangedEventHandler PropertyChanged;

		public string Folder
		{
			get => _folder;
			set { _folder = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Folder))); }
		}

		public string SystemName
		{
			get => _systemName;
			set { _systemName = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SystemName))); }
		}

		/// <summary>Starts in defaultFolder, or in the user's documents when it is null.</summary>
		public void Init(string defaultFolder)
		{
			Folder = defaultFolder ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
		}
	}
}

// Stand-in for the host program's API: a RAPID task context over one controller file.
using System.Collections.Generic;
using System.Threading.Tasks;
using RobotStudio.Services.Rapid;
using RobotStudio.Services.RobApi;

namespace ValleTia.EventRecorder
{
	/// <summary>A task context that works on one RAPID file of the controller, apart from the task's loaded modules.</summary>
	public class IsolatedRapidTaskContext : RapidTaskContext
	{
		private IsolatedRapidTaskContext(RobControllerConnection connection, RapidTaskContext taskContext, string filePath)
			: base(connection, taskContext.TaskUrl.TaskName)
		{
			Connection = connection;
			TaskContext = taskContext;
			FilePath = filePath;
		}

		public RobControllerConnection Connection { get; }
		public RapidTaskContext TaskContext { get; }
		public string FilePath { get; }

		/// <summary>Documents opened and not yet released.</summary>
		public List<IsolatedRapidDocument> OpenDocuments { get; } = new List<IsolatedRapidDocument>();

		/// <summary>A context for the file, or null without a connection, task context or file.</summary>
		public static IsolatedRapidTaskContext GetRapidTaskContext(RobControllerConnection connection, RapidTaskContext taskContext, string filePath) =>
			connection == null || taskContext == null || string.IsNullOrEmpty(filePath) ? null : new IsolatedRapidTaskContext(connection, taskContext, filePath);

		public Task<IsolatedRapidDocument> OpenDocumentFromControllerFileItem(string filePath)
		{
			var document = new IsolatedRapidDocument(filePath);
			OpenDocuments.Add(document);
			return Task.FromResult(document);
		}

		public void ReleaseDocument(IsolatedRapidDocument document) => OpenDocuments.Remove(document);

		/// <summary>The file is one module: the document named by the file.</summary>
		public override IEnumerable<RapidCodeDocument> GetCodeDocuments() =>
			new[] { new RapidCodeDocument(System.IO.Path.GetFileNameWithoutExtension(FilePath)) };
	}

	/// <summary>A RAPID module file opened in an isolated context.</summary>
	public class IsolatedRapidDocument
	{
		public IsolatedRapidDocument(string filePath)
		{
			FilePath = filePath;
		}

		public string FilePath { get; }

		/// <summary>The name the document is shown under: its file name.</summary>
		public string GetDocumentId() => System.IO.Path.GetFileName(FilePath);
	}
}

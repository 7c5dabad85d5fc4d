// Stand-in for the host program's API (draft)
using System;

namespace ValleTia.EventRecorder
{
	public partial class IsolatedRapidTaskContext
	{
		public static dynamic GetRapidTaskContext(object p0, object p1, object p2) { return default; }
	}

	public partial class IsolatedRapidTaskContext_GetRapidTaskContext
	{
		public global::System.Threading.Tasks.Task<global::ValleTia.EventRecorder.IsolatedRapidTaskContext_GetRapidTaskContext_OpenDocumentFromControllerFileItem_Result> OpenDocumentFromControllerFileItem() => default;
		public void ReleaseDocument() { }
	}

	public partial class IsolatedRapidTaskContext_GetRapidTaskContext_OpenDocumentFromControllerFileItem_Result
	{
		public dynamic GetDocumentId() => default;
	}

}

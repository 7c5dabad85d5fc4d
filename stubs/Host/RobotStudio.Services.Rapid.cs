// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.Services.Rapid
{
	public enum ControllerObjectType
	{
		Task
	}

	public partial class ControllerWindowManager
	{
		public static bool CloseAllControllerWindowsByCategory(object p0) { return default; }
	}

	public partial class GraphicComponentGroup
	{
		public GraphicComponentGroup() { }
		public dynamic GraphicComponents { get; set; }
		public dynamic Name { get; set; }
	}

	public partial class RapidStorageType
	{
		public static global::RobotStudio.Services.Rapid.RapidStorageType Const { get; set; }
		public static global::RobotStudio.Services.Rapid.RapidStorageType None { get; set; }
		public static global::RobotStudio.Services.Rapid.RapidStorageType Pers { get; set; }
		public static global::RobotStudio.Services.Rapid.RapidStorageType TaskPers { get; set; }
		public static global::RobotStudio.Services.Rapid.RapidStorageType Var { get; set; }
	}

	public partial class RapidSymbol
	{
		public string Name { get; set; }
		public dynamic Url { get; set; }
	}

	public partial class RapidSymbolDataDeclaration
	{
		public dynamic DataType { get; set; }
		public global::RobotStudio.Services.Rapid.RapidSymbolDataDeclarationKind Kind { get; set; }
	}

	public enum RapidSymbolDataDeclarationKind
	{
		Alias, Constant, Macro, Persistent, TaskPersistent, Variable
	}

	public partial class RapidSymbolProcedure : global::RobotStudio.Services.Rapid.RapidSymbol
	{
		public bool? Local { get; set; }
		public dynamic Parameters { get; set; }
	}

	public partial class RapidSymbolRoutine
	{
	}

	public partial class RapidSyncOperation
	{
		public RapidSyncOperation(object p0, object p1) { }
		public global::System.Threading.Tasks.Task CommitModuleChangesAsync() { return default; }
		public void Dispose() { }
		public global::System.Threading.Tasks.Task SyncDataAsync(object p0, object p1, object p2) { return default; }
		public global::System.Threading.Tasks.Task<bool> SyncPathProcedureAsync(object p0, object p1, object p2, object p3, object p4, object p5) { return default; }
	}

	public partial class RapidSyncService
	{
		public static dynamic SerializeRapidProcedure(object p0, object p1, object p2, object p3) { return default; }
	}

	public partial class RapidTaskContext
	{
		public global::System.Threading.Tasks.Task BaseSymbolTableComplete { get; set; }
		public dynamic GetCodeDocuments() { return default; }
		public dynamic RobControllerConnection { get; set; }
		public dynamic SymbolTable { get; set; }
		public dynamic TaskUrl { get; set; }
	}

	public partial class SearchHelper
	{
		public static bool FilterAll(object p0, object p1) { return default; }
	}

	public partial class GraphicComponentGroup_GraphicComponents
	{
		public void Add() { }
	}

	public partial class RapidSymbol_Url
	{
		public bool IsValidRapidUrl { get; set; }
	}

	public partial class RapidSymbolProcedure_Parameters
	{
		public int Count { get; set; }
	}

	public partial class RapidSyncService_SerializeRapidProcedure
	{
		public global::RobotStudio.Services.RapidSync.IRasSeries InstructionSeries { get; set; }
	}

	public partial class RapidTaskContext_GetCodeDocuments_Item
	{
		public dynamic CurrentSnapshot { get; set; }
	}

	public partial class RapidTaskContext_GetCodeDocuments_Item_CurrentSnapshot
	{
		public dynamic GetModuleName() => default;
	}

	public partial class RapidTaskContext_RobControllerConnection
	{
		public dynamic ControllerInfo { get; set; }
	}

	public partial class RapidTaskContext_RobControllerConnection_ControllerInfo
	{
		public string SystemId { get; set; }
	}

	public partial class RapidTaskContext_SymbolTable
	{
		public dynamic FindSymbolFromLocation() => default;
		public dynamic GetAllTaskSymbols() => default;
	}

	public partial class RapidTaskContext_TaskUrl
	{
		public string TaskName { get; set; }
	}

}

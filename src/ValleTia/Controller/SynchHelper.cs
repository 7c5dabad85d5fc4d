/*
 * Builds a checked tree of a controller's tasks and, under each task, groups for tooldata, work
 * objects and path procedures with their targets. It then synchronizes the checked items between
 * the station and the controller's RAPID code in the direction given at construction. PopulateList
 * must run first: it sets _ctrl, builds the tree from station objects (ToController) or from
 * controller symbols (ToStation), and checks each task's program. PopulatePathTargets fills path
 * nodes with their targets. SynchronizeAsync then drives DoSynch over the checked nodes, reports
 * progress and logs a summary. Shared state is the controller in _ctrl, symbols gathered per task
 * in _allSymbols, and one cached RapidSyncOperation per task that Dispose releases.
 */
using ValleTia.GUISupport;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.UI;
using ActiproSoftware.Text;
using RobotStudio.API.Internal;
using RobotStudio.Services.Controller;
using RobotStudio.Services.Rapid;
using RobotStudio.Services.Rapid.Language;
using RobotStudio.Services.RapidLanguage;
using RobotStudio.Services.RapidLanguage.Symbols;
using RobotStudio.Services.RapidSync;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.Retained;
using RobotStudio.UI.Rapid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Task = System.Threading.Tasks.Task;

namespace ValleTia.Controller
{
    /// <summary>
    /// Owns the RapidSyncOperation objects it creates through GetSyncOperation, so an instance
    /// should be disposed once synchronizing is done, as SyncAll does with a using block.
    /// </summary>
    public sealed class SynchHelper : IDisposable
    {
        /// <summary>
        /// Module names that nodes can be assigned to; the same collection instance is handed to
        /// every SynchTreeNode, so names added later by PopulateModules show up in nodes built
        /// before it ran.
        /// </summary>
        private readonly ObservableCollection<string> _allModules = new ObservableCollection<string>();
        /// <summary>
        /// The ProjectObject or RapidTaskContext given to the constructor; for any other root type
        /// it stays null, GetController then returns null and PopulateList adds nothing to the
        /// tree.
        /// </summary>
        private readonly object _root;
        /// <summary>
        /// One sync operation per task, created on first use by GetSyncOperation so that its data,
        /// paths and the final commit in DoSynch all go through the same operation object.
        /// </summary>
        private readonly Dictionary<RsTask, RapidSyncOperation> _syncOps = new Dictionary<RsTask, RapidSyncOperation>();
        /// <summary>
        /// Receives a (task name, module name) pair for each non-system module that
        /// CreateControllerTaskItem lists.
        /// </summary>
        private readonly List<Tuple<string, string>> _modules = new List<Tuple<string, string>>();
        /// <summary>
        /// Station task whose items start checked; set when the root is a task, or in task-context
        /// mode toward the controller when a station task of the same name exists.
        /// </summary>
        private readonly RsTask _selectedTask;
        /// <summary>
        /// Controller whose items all start checked when the root is that controller; compared with
        /// _ctrl in CreateStationTaskItemAsync.
        /// </summary>
        private readonly RsIrc5Controller _selectedController;
        private readonly SyncDirection _syncDirection;
        /// <summary>
        /// Only affects the module list read from the controller in CreateControllerTaskItem;
        /// SyncAll passes true.
        /// </summary>
        private readonly bool _skipSystemModules;

        /// <summary>
        /// Controller resolved by PopulateList; it is null until then, and most methods below
        /// dereference it, so PopulateList has to run before synchronizing.
        /// </summary>
        private RsIrc5Controller _ctrl;
        /// <summary>
        /// Symbols of every controller task built so far, appended per task by
        /// CreateControllerTaskItem; it stays null when the tree is built from the station.
        /// </summary>
        private List<SymbolInfo> _allSymbols;
        /// <summary>
        /// Scalar robtarget symbols picked from _allSymbols the first time a controller path node
        /// is filled; DoSynch reads this list and _allJointTargets to recreate orphan targets in
        /// the station.
        /// </summary>
        private List<SymbolInfo> _allRobTargets;
        private List<SymbolInfo> _allJointTargets;

        /// <summary>
        /// Storage choices offered for target nodes.
        /// </summary>
        private static readonly string[] _storeStrings = new string[]
        { 
            "CONST", "PERS","TASK PERS","VAR" 
        };

        /// <summary>
        /// Storage choices offered for tooldata and work object nodes, which are limited to
        /// persistent storage.
        /// </summary>
        private static readonly string[] _storeStringsLimited = new string[]
        { 
            "PERS","TASK PERS"
        };

        /// <summary>
        /// Accepts either a project object (task, controller or other station object) or a RAPID
        /// task context; which one it is decides how the controller, task list and module list are
        /// found later.
        /// </summary>
        public SynchHelper(object root, SyncDirection direction, bool skipSystemModules = false)
        {
            _syncDirection = direction;
            _skipSystemModules = skipSystemModules;
            if (root is ProjectObject)
            {
                _root = root;

                // The as casts leave these null when the project object is of another kind, such
                // as a single tooldata, so only the selection decides what starts checked.
                _selectedTask = root as RsTask;
                _selectedController = root as RsIrc5Controller;
            }
            else if (root is RapidTaskContext)
            {
                _root = root;

                _selectedTask = null;
                _selectedController = null;

                // Toward the controller a station task with the task context's name is looked up,
                // case-insensitively, so that its items start checked; toward the station no
                // station task is preselected.
                if (direction == SyncDirection.ToController)
                {
                    var ctrl = GetController(_root);
                    if (ctrl != null)
                    {
                        var taskName = ((RapidTaskContext)_root).TaskUrl.TaskName;
                        _selectedTask = ctrl.Tasks.FirstOrDefault(t => t.Name.Equals(taskName, StringComparison.OrdinalIgnoreCase));
                    }
                }
            }
        }

        /// <summary>
        /// Disposes every cached sync operation and empties the cache, so a second call disposes
        /// nothing twice.
        /// </summary>
        public void Dispose()
        {
            foreach (var op in _syncOps.Values)
            {
                op.Dispose();
            }

            _syncOps.Clear();
        }

        /// <summary>
        /// Set by PopulateList when the program check of any task reports errors; it is never reset
        /// to false.
        /// </summary>
        public bool RapidErrorsDetected { get; private set; }

        /// <summary>
        /// Walks the task nodes under root and syncs each checked item through that task's sync
        /// operation, in a fixed order: tools, work objects, paths, then targets below partly
        /// checked paths, and finally commits module changes. Logs produced by the operations are
        /// added to syncLogMessageList. The result is false only for a null root; failures of
        /// single items or tasks are logged and do not change it.
        /// </summary>
        private async Task<bool> DoSynch(WpfTreeNode root, List<SyncLogMessage> syncLogMessageList)
        {
            if (root == null)
            {
                return false;
            }

            if (_syncDirection == SyncDirection.ToController)
            {
                // Toward the controller each node first applies its values, before anything is
                // sent.
                foreach (SynchTreeNode synchNode in root.Descendants<SynchTreeNode>())
                {
                    synchNode.ApplyValues();
                }
            }

            // Counts the checked item nodes three levels down (task, group, item) to size the
            // progress steps; for example 2 tools, 1 work object and 2 paths give 5 items and a
            // step of 0.2. With no checked item the double division gives infinity, which is never
            // used because no item then advances the progress.
            var selectedItemCount =
                root.Children.
                    SelectMany(task => 
                        task.Children.SelectMany(group => group.Children.OfType<WpfCheckedTreeNode>().Where(i => i.IsChecked == true))
                    ).Count();

            double currentProgress = 0;
            double progressPerItem = 1.0 / selectedItemCount;
            // The children of root must be task nodes whose Tag is the RsTask; SyncAll therefore
            // passes the controller node, not the outer tree root.
            foreach (var taskNode in root.Children)
            {
                var task = taskNode.Tag as RsTask;
                if (task != null)
                {
                    // Fetched before the existence check, so a skipped task still gets a cached
                    // operation that Dispose later releases.
                    RapidSyncOperation syncOp = GetSyncOperation(task);
                    // A task that is in the station but not in the controller, or that differs
                    // from the task context's task, is skipped with a warning and the loop moves
                    // on to the next task.
                    if (!TasksExistInController(task.Name))
                    {
                        Logger.AddMessage(new LogMessage(String.Format(ControllerResource.TASK_NOT_EXIST_IN_VC, task.Name), LogMessageSeverity.Warning));
                        continue;
                    }

                    // Toward the station, persistent values in the running controller are written
                    // to the modules first, so the data read afterwards is current.
                    if (_syncDirection == SyncDirection.ToStation)
                    {
                        await UpdatePersistentData(taskNode as SynchTreeNode);
                    }

                    try
                    {
                        // Group positions are fixed by construction order in both tree builders: 0
                        // tooldata, 1 work objects, 2 paths and targets.
                        var toolsNode = taskNode.Children.ElementAt(0);

                        foreach (var toolNode in toolsNode.Children.OfType<WpfCheckedTreeNode>().Where(n => n.IsChecked == true))
                        {
                            // GetID gives "module/name" only for SynchTreeNode items; an empty or
                            // null ID skips the item without advancing progress.
                            var toolID = GetID(task, toolNode);
                            if (!string.IsNullOrEmpty(toolID))
                            {
                                var logMessageList = new List<SyncLogMessage>();
                                // Each item gets its own log list, which is appended to the
                                // overall list once the call returns; if the call throws, its
                                // messages are lost and the outer catch ends this task.
                                await syncOp.SyncDataAsync(task, toolID, logMessageList);
                                currentProgress += progressPerItem;
                                ProgressPane.OnProgress(currentProgress);
                                syncLogMessageList.AddRange(logMessageList);
                            }
                        }

                        var wobjsNode = taskNode.Children.ElementAt(1);

                        foreach (var wobjNode in wobjsNode.Children.OfType<WpfCheckedTreeNode>().Where(n => n.IsChecked == true))
                        {
                            // Same handling as for tools: only items with an ID are synced, and
                            // each one advances the progress by one step.
                            var wobjID = GetID(task, wobjNode);
                            if (!string.IsNullOrEmpty(wobjID))
                            {
                                var logMessageList = new List<SyncLogMessage>();
                                await syncOp.SyncDataAsync(task, wobjID, logMessageList);
                                currentProgress += progressPerItem;
                                ProgressPane.OnProgress(currentProgress);
                                syncLogMessageList.AddRange(logMessageList);
                            }
                        }

                        var pathsNode = taskNode.Children.ElementAt(2);

                        // This query is lazy and is enumerated twice below, so the first pass
                        // finishes adding and flagging every checked procedure before the second
                        // pass syncs any of them.
                        var checkedPaths = pathsNode.Children.OfType<WpfCheckedTreeNode>().Where(n => n.IsChecked == true);

                        // Ensure that there is a RsPathProcedure for each checked node and
                        // flag it for synchronization.

                        foreach (SynchTreeNode pathNode in checkedPaths)
                        {
                            try
                            {
                                // A node built from controller symbols has no RsPathProcedure tag,
                                // so the station procedure is looked up by name in the node's
                                // module scope.
                                if (!(pathNode.Tag is RsPathProcedure path))
                                {
                                    path = task.FindPathProcedureFromModuleScope(pathNode.Name, pathNode.Module);
                                    // A new procedure is made when none is found, or when the
                                    // found one differs in both local flag and module. For
                                    // example, node Module "M2" Local false against a found
                                    // procedure in "M1" with Local true creates a new one; with
                                    // equal Local flags the found procedure is reused and moved to
                                    // "M2".
                                    if (path == null || (path.Local != pathNode.Local && path.ModuleName != pathNode.Module))
                                    {
                                        path = new RsPathProcedure(pathNode.Name)
                                        {
                                            ModuleName = pathNode.Module,
                                            Local = pathNode.Local
                                        };

                                        task.PathProcedures.Add(path);
                                    }
                                    else
                                    {
                                        path.ModuleName = pathNode.Module;
                                    }
                                }

                                path.SetSynchronizeFlag(true);
                            }
                            catch (Exception ex)
                            {
                                // A failure for one procedure is logged and the remaining checked
                                // procedures are still prepared.
                                ApplicationLogger.LogException(ex);
                            }
                        }

                        foreach (SynchTreeNode pathNode in checkedPaths)
                        {
                            var pathID = GetID(task, pathNode);
                            if (!string.IsNullOrEmpty(pathID))
                            {
                                ProgressPane.SetText(pathNode.Name);
                                bool success = false;
                                Exception exc = null;
                                var logMessageList = new List<SyncLogMessage>();
                                try
                                {
                                    // The operation reports its own progress within this item's
                                    // slice, from currentProgress to currentProgress plus one
                                    // step; the progress only moves on when the call returns
                                    // without throwing.
                                    success = await syncOp.SyncPathProcedureAsync(task, pathID, logMessageList, ProgressPane.OnProgress, currentProgress, currentProgress + progressPerItem);
                                    syncLogMessageList.AddRange(logMessageList);
                                    currentProgress += progressPerItem;
                                }
                                catch (Exception ex)
                                {
                                    exc = ex;
                                }
                                finally
                                {
                                    // On failure the header names controller, path ID and task; a
                                    // thrown exception is logged with its message, otherwise a
                                    // detail text is built from the operation's log messages.
                                    if (!success)
                                    {
                                        var header = string.Format(ControllerResource.SYNC_TO_STATION_FAILED_PATH, _ctrl.ToString(), pathID, task.Name);
                                        if (exc != null)
                                            ApplicationLogger.LogException(header + " " + exc.Message, exc, true);
                                        else
                                        {
                                            StringBuilder sb = new StringBuilder();

                                            foreach (var msg in logMessageList)
                                            {
                                                // Each message ID is turned into a resource key by
                                                // prefixing its enum name, for example an ID named X
                                                // looks up "SYNCLOGMSG_X"; messages with no such
                                                // resource are left out of the detail text.
                                                var msgFormatString = $"SYNCLOGMSG_{Enum.GetName(typeof(SyncLogMessageId), msg.Id)}";
                                                var formatString = ControllerResource.ResourceManager.GetString(msgFormatString);
                                                if (formatString != null)
                                                    sb.AppendFormat(formatString, msg.StringArguments.Cast<object>().ToArray());
                                            }

                                            Logger.AddMessage(new LogMessage(header, "Rapid", sb.ToString(), LogMessageSeverity.Warning));
                                        }
                                    }
                                }
                            }
                        }

                        // Path nodes whose check state is null, meaning neither checked nor
                        // unchecked, are not synced as procedures, but their checked target
                        // children are synced one by one as data.
                        var orphanTargets = pathsNode.Children.OfType<WpfCheckedTreeNode>()
                            .Where(n => !n.IsChecked.HasValue);

                        foreach (var orphanTargetNode in orphanTargets)
                        {
                            // Check for checked targets under orphan (parent) targets..
                            var checkedOrphanTargets = orphanTargetNode.Children.OfType<WpfCheckedTreeNode>().Where(n => n.IsChecked == true);

                            foreach (SynchTreeNode targetNode in checkedOrphanTargets)
                            {
                                var targetDecl = targetNode.Tag as RsDataDeclaration;
                                // When the station has no declaration for the target, one is
                                // created only if exactly one robtarget, or else exactly one
                                // jointtarget, symbol matches task, module and name; with none or
                                // several matches the target is skipped.
                                if (targetDecl == null)
                                {
                                    if (_allRobTargets.Where(sym =>
                                        sym.MatchTaskModuleAndName(task.Name, targetNode.Module, targetNode.Name)).Count() == 1)
                                    {
                                        targetDecl = new RsRobTarget { Name = targetNode.Name, ModuleName = targetNode.Module };

                                        task.DataDeclarations.Add(targetDecl);

                                        // Setting the robtarget targets wobj will result in the sync code not pushing point information...
                                        var targetWobj = task.FindDataDeclarationFromModuleScope("wobj0", String.Empty) as RsWorkObject;
                                        // The robtarget is also added as a station target under
                                        // wobj0, found in task scope; the comment above gives the
                                        // reason.
                                        task.Targets.Add(new RsTarget(targetWobj, (RsRobTarget)targetDecl));
                                    }
                                    else if (_allJointTargets.Where(sym =>
                                        sym.MatchTaskModuleAndName(task.Name, targetNode.Module, targetNode.Name)).Count() == 1)
                                    {
                                        targetDecl = new RsJointTarget { Name = targetNode.Name, ModuleName = targetNode.Module };
                                        task.DataDeclarations.Add(targetDecl);
                                    }
                                }

                                if (targetDecl != null)
                                {
                                    var logMessageList = new List<SyncLogMessage>();
                                    // Orphan targets do not advance the progress bar, since they
                                    // are not part of the counted items.
                                    await syncOp.SyncDataAsync(task, GetID(task, targetNode), logMessageList);
                                    syncLogMessageList.AddRange(logMessageList);
                                }
                            }
                        }

                        // Module changes are committed once per task, after all of its items.
                        await syncOp.CommitModuleChangesAsync();
                        if (_syncDirection == SyncDirection.ToController && _ctrl.GetControllerConnection() != null)
                        {
                            try
                            {
                                // Toward the controller the task's program is checked after the
                                // commit; any failure of the check is ignored.
                                await RapidDebugManager.CheckProgram(_ctrl.GetControllerConnection(), task.Name, false, false);
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception while syncing a task is logged without a dialog, and the
                        // remaining tasks still run.
                        ApplicationLogger.LogException(ex, false);
                    }
                }
            }

            // True whenever a tree was given; per-item results reach the user only through the
            // log.
            return true;
        }

        /// <summary>
        /// Fills a controller path node with the targets that its RAPID code refers to. The
        /// procedure is serialized, each instruction sentence is matched against the task's
        /// instruction descriptions, and the point arguments found become child nodes through
        /// AddTarget.
        /// </summary>
        private void AddProcedureRobTargets(SynchTreeNode pathNode)
        {
            // The task name comes from the grandparent node's text, so the node must sit under a
            // paths group inside a task node; an unknown task name leaves the node empty.
            var taskName = pathNode.Parent.Parent.Text;
            RsTask t = null;
            if (!_ctrl.Tasks.TryGetTask(taskName, out t))
            {
                return;
            }

            RapidLanguageUtils.GetMaxRapidIdentifierLength(_ctrl.GetControllerConnection());

            var op = GetSyncOperation(t);

            var procSeries = RapidSyncService.SerializeRapidProcedure(op, t, pathNode.Module, pathNode.Name);
            var sentences = ((IRasSeries)procSeries.InstructionSeries).GetSentencesAsync().PumpingResult(-1);
            // With no sentences the node stays without children.
            if (sentences == null)
            {
                return;
            }

            foreach (RasSentence s in sentences)
            {
                // Instructions without a known description are skipped, so only sentences of known
                // instructions can add targets.
                s.GetInstructionNameTokenData(out RasToken.TokenType _, out string instrName);

                if (t.InstructionDescriptions.TryGetInstructionDescription(instrName, out var instrDesc))
                {
                    var rtarget = string.Empty;
                    var rtargetTo = string.Empty;
                    var rtargetNormalOrigin = string.Empty;
                    var jtarget = string.Empty;

                    // Look for point tokens...
                    var category = RasToken.GetCategory(RasToken.TokenType.BasicParserPoint);
                    // Only tokens of the point category are examined; as used here, Strings[0]
                    // holds the parameter name looked up in the description and Strings[1] the
                    // argument value taken as the target name.
                    foreach (var t1 in s.Tokens.Where(token => RasToken.GetCategory(token.Type) == category))
                    {
                        var paramDesc = instrDesc.FindInstructionParameter(t1.Strings[0]);
                        if (paramDesc != null && paramDesc.PointType != RsPointType.NotAPoint)
                        {
                            switch (paramDesc.PointType)
                            {
                                case RsPointType.RobTarget:
                                    // For each point kind only the first argument in the sentence
                                    // is kept; later arguments of the same kind are ignored.
                                    if (string.IsNullOrEmpty(rtarget))
                                    {
                                        rtarget = t1.Strings[1];
                                    }
                                    break;
                                case RsPointType.RoutineRoundDataRoutine:
                                    if (string.IsNullOrEmpty(rtargetTo))
                                    {
                                        rtargetTo = t1.Strings[1];
                                    }
                                    break;
                                case RsPointType.NormalOrigin:
                                    if (string.IsNullOrEmpty(rtargetNormalOrigin))
                                    {
                                        rtargetNormalOrigin = t1.Strings[1];
                                    }
                                    break;
                                case RsPointType.JointTarget:
                                    if (string.IsNullOrEmpty(jtarget))
                                    {
                                        jtarget = t1.Strings[1];
                                    }
                                    break;
                                default:
                                    // A point type not listed here throws NotSupportedException,
                                    // which is not caught in this method or in
                                    // PopulatePathTargets.
                                    throw new NotSupportedException(paramDesc.PointType.ToString());
                            }
                        }
                    }

                    // Image 7 is used for robtargets and 10 for jointtargets, as on the station
                    // side; names left empty are ignored inside AddTarget.
                    AddTarget(pathNode, pathNode.Module, rtarget, _allRobTargets, 7, t.Name);
                    AddTarget(pathNode, pathNode.Module, rtargetNormalOrigin, _allRobTargets, 7, t.Name);
                    AddTarget(pathNode, pathNode.Module, rtargetTo, _allRobTargets, 7, t.Name);
                    AddTarget(pathNode, pathNode.Module, jtarget, _allJointTargets, 10, t.Name);
                }
            }
        }

        /// <summary>
        /// Fills a path node with its targets when it is first expanded. A station procedure lists
        /// the targets that the arguments of its move instructions name; a controller procedure
        /// lists the targets found in its RAPID code.
        /// </summary>
        public Task PopulatePathTargets(SynchTreeNode pathNode)
        {
            if (pathNode == null)
            {
                // Returns an already completed task because all work here is synchronous.
                return Task.CompletedTask;
            }

            if (pathNode.Tag is RsPathProcedure path)
            {
                // Station procedure: every argument of every move instruction is offered as a
                // target, and AddTarget keeps only those that resolve to a robtarget or
                // jointtarget in the procedure's module scope.
                var task = path.Parent as RsTask;
                foreach (var instruction in path.Instructions.OfType<RsMoveInstruction>())
                {
                    foreach (var arg in instruction.InstructionArguments)
                    {
                        AddTarget(task, path, pathNode, arg);
                    }
                }
            }
            else
            {
                // The target symbols are picked once from the symbols read for the controller
                // tasks, with the same storage and local values the data rows show.
                if (_allRobTargets == null)
                {
                    // Both lists are built together, only on the first call; a null _allRobTargets
                    // marks that neither has been built yet.
                    _allRobTargets = GetTargetSymbols("robtarget");
                    _allJointTargets = GetTargetSymbols("jointtarget");
                }

                AddProcedureRobTargets(pathNode);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Picks the scalar, non-alias data declarations of the given RAPID type (compared
        /// case-insensitively) from the collected symbols, with their local flag and storage kind;
        /// with no symbols collected yet the list is empty.
        /// </summary>
        private List<SymbolInfo> GetTargetSymbols(string dataType)
        {
            return (_allSymbols ?? new List<SymbolInfo>())
                .Select(s => s.Symbol)
                .OfType<RapidSymbolDataDeclaration>()
                .Where(d => d.Kind != RapidSymbolDataDeclarationKind.Alias && d.NumDimensions == 0)
                .Where(d => d.DataType.Equals(dataType, StringComparison.OrdinalIgnoreCase))
                .Select(d => new SymbolInfo { Symbol = d, Local = d.Local, Storage = GetSymbolStorageType(d) })
                .ToList();
        }

        private RapidSyncOperation GetSyncOperation(RsTask task)
        {
            // Creates the operation on first request for a task and returns the same one
            // afterwards, keyed by the RsTask instance.
            if (!_syncOps.TryGetValue(task, out var op))
            {
                op = new RapidSyncOperation(GetTaskContext(task), _syncDirection);
                _syncOps.Add(task, op);
            }
            return op;
        }

        private RapidTaskContext GetTaskContext(RsTask task)
        {
            // In task-context mode that one context is returned for every task passed in.
            if ((_root is RapidTaskContext))
            {
                return _root as RapidTaskContext;
            }

            // Otherwise the context is taken from the connection of the controller that owns the
            // task, by task name.
            return ControllerSymbolManager.GetTaskContext((task.Parent as RsIrc5Controller).ControllerConnection.RobConnection as RobControllerConnection, task.Name);
        }

        /// <summary>
        /// Returns the last segment of the controller's system path, for example a path ending in
        /// \Cell1 gives Cell1; for roots other than a task or controller it returns an empty
        /// string.
        /// </summary>
        private string GetSystemName(ProjectObject root)
        {
            string systemName = string.Empty;

            if (root is RsTask)
            {
                systemName = (root.Parent as RsIrc5Controller).SystemPath;
            }
            else if (root is RsIrc5Controller)
            {
                systemName = (root as RsIrc5Controller).SystemPath;
            }

            return System.IO.Path.GetFileName(systemName);
        }

        private RsIrc5Controller GetController(object root)
        {
            if (root is ProjectObject)
            {
                // For a project object the nearest controller above it is used.
                return ((ProjectObject)root).GetInternalParentOfType<RsIrc5Controller>(true);
            }

            if ((root is RapidTaskContext) && ((RapidTaskContext)root).RobControllerConnection != null)
            {
                // For a task context the controller is found through the system ID of its
                // controller connection; a context without a connection gives null.
                return VcUtils.GetControllerFromSystemId(((RapidTaskContext)root).RobControllerConnection.ControllerInfo.SystemId);
            }

            return null;
        }

        /// <summary>
        /// Adds a child for one station move-instruction argument when it names a robtarget or
        /// jointtarget in the procedure's module scope. Names already shown are skipped,
        /// case-insensitively, so a target used by several instructions appears once. The new child
        /// copies the path node's check state.
        /// </summary>
        private void AddTarget(RsTask task, RsPathProcedure path, SynchTreeNode pathItem, RsInstructionArgument arg)
        {
            if (arg == null)
            {
                return;
            }

            if (pathItem.Children.Any(i => string.Equals(i.Text, arg.Value, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            var targetDecl = task.FindDataDeclarationFromModuleScope(arg.Value, path.ModuleName);
            if (targetDecl != null)
            {
                var rt = targetDecl as RsRobTarget;
                var jt = targetDecl as RsJointTarget;

                if (rt != null)
                {
                    var node = new SynchTreeNode(rt, 7, _allModules, _storeStrings, null);
                    node.Checked = pathItem.Checked;
                    pathItem.Children.Add(node);
                }
                else if (jt != null)
                {
                    var node = new SynchTreeNode(jt, 10, _allModules, _storeStrings, null);
                    node.Checked = pathItem.Checked;
                    pathItem.Children.Add(node);
                }
            }
        }

        /// <summary>
        /// Builds the node for one station task with three groups: tooldata, work objects, and
        /// paths with targets. An item starts checked when it is in the current selection, when its
        /// task is the selected task, or when the controller being synced is the selected
        /// controller. A group opens when any of its items is checked, and the task node opens when
        /// any group is open.
        /// </summary>
        private async Task<WpfTreeNode> CreateStationTaskItemAsync(RsTask task)
        {
            WpfTreeNode taskItem = new SynchTreeNode(task, 1, null, null, null);
            WpfTreeNode toolsItem = new SynchTreeNode(ControllerResource.TOOLDATA, 2);
            toolsItem.Children.DisplayOrder = DisplayOrder.Chronological;
            WpfTreeNode wobjsItem = new SynchTreeNode(ControllerResource.WORKOBJECT, 6);
            wobjsItem.Children.DisplayOrder = DisplayOrder.Chronological;
            WpfTreeNode pathsItem = new SynchTreeNode(String.Format("{0} & {1}", ControllerResource.PATHS, ControllerResource.TARGETS), 8);
            pathsItem.Children.DisplayOrder = DisplayOrder.Chronological;

            taskItem.Children.Add(toolsItem);
            taskItem.Children.Add(wobjsItem);
            taskItem.Children.Add(pathsItem);

            // tool0 and wobj0 are left out, so the built-in defaults are never offered for sync.
            foreach (RsToolData tooldata in task.FindDataDeclarationsByType("tooldata").
                Where(t => t.Name != "tool0"))
            {
                SynchTreeNode toolItem = new SynchTreeNode(tooldata, 3, _allModules, _storeStringsLimited, null);
                toolsItem.Children.Add(toolItem);
                // _ctrl is set by PopulateList before this runs, so with a controller as root
                // every item starts checked.
                toolItem.Checked =
                    Selection.SelectedObjects.Contains(tooldata)
                    || _selectedTask == task
                    || _ctrl == _selectedController;

                if (toolItem.Checked == true)
                {
                    toolsItem.IsExpanded = true;
                }
            }

            foreach (RsWorkObject workObject in task.FindDataDeclarationsByType("wobjdata").
                Where(w => w.Name != "wobj0"))
            {
                SynchTreeNode wobjItem = new SynchTreeNode(workObject, 5, _allModules, _storeStringsLimited, null);
                wobjsItem.Children.Add(wobjItem);
                wobjItem.Checked =
                    Selection.SelectedObjects.Contains(workObject)
                    || _selectedTask == task
                    || _ctrl == _selectedController;

                if (wobjItem.Checked == true)
                {
                    wobjsItem.IsExpanded = true;
                }
            }

            foreach (var path in task.PathProcedures)
            {
                // A procedure in a system module gets the configured path module name as the
                // node's last constructor argument; if the attributes cannot be read it is treated
                // as a normal module and gets null.
                var ma = await TryGetModuleAttributes(task.Name, path.ModuleName);
                var pathModule =
                    (ma?.HasFlag(RobModuleAttributes.SysModule) == true) ?
                        (Options.GetValue("RobotStudio", "SyncDataPath.ModuleName") as string) : null;

                var pathItem = new SynchTreeNode(path, 9, _allModules, null, pathModule);
                pathItem.Children.DisplayOrder = DisplayOrder.Chronological;
                pathsItem.Children.Add(pathItem);
                pathItem.Checked = Selection.SelectedObjects.Contains(path) || _selectedTask == task || _ctrl == _selectedController;

                if (pathItem.Checked == true)
                {
                    pathsItem.IsExpanded = true;
                }
            }

            if (toolsItem.IsExpanded || wobjsItem.IsExpanded || pathsItem.IsExpanded)
            {
                taskItem.IsExpanded = true;
            }

            return taskItem;
        }

        /// <summary>
        /// Returns null instead of throwing when the attributes cannot be read, including when
        /// there is no controller connection.
        /// </summary>
        private async Task<RobModuleAttributes?> TryGetModuleAttributes(string taskName, string moduleName)
        {
            try
            {
                return await _ctrl.GetControllerConnection().Rapid.GetModuleAttributes(taskName, moduleName);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A RAPID symbol together with the local flag and storage kind that the tree shows for it.
        /// The match methods parse the symbol's URL and compare task, module and name
        /// case-insensitively.
        /// </summary>
        private class SymbolInfo
        {
            public RapidSymbol Symbol;
            public bool? Local;
            public RapidStorageType? Storage;

            /// <summary>
            /// Compares module and name only, ignoring the task; AddTarget uses it to find a target
            /// already listed under a node.
            /// </summary>
            public bool MatchModuleAndName(string module, string name)
            {
                var ru = new RapidUrl(Symbol.Url);

                return
                    string.Equals(ru.ModuleName, module, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(Symbol.Name, name, StringComparison.OrdinalIgnoreCase);
            }

            public bool MatchTaskAndModule(string task, string module)
            {
                var ru = new RapidUrl(Symbol.Url);

                return
                    string.Equals(ru.TaskName, task, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(ru.ModuleName, module, StringComparison.OrdinalIgnoreCase);
            }

            public bool MatchTaskModuleAndName(string task, string module, string name)
            {
                var ru = new RapidUrl(Symbol.Url);

                return
                    string.Equals(ru.TaskName, task, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(Symbol.Name, name, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(ru.ModuleName, module, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Creates a node from a controller symbol. Routine symbols get DelayPopulate with
        /// chronological child order, so their targets can be added later when the node is first
        /// filled.
        /// </summary>
        private SynchTreeNode CreateSynchSymbol(string moduleName, SymbolInfo rs, int img)
        {
            var item = new SynchTreeNode(
                rs.Symbol.Name,
                img,
                moduleName,
                rs.Local,
                rs.Storage,
                null);

            if (rs.Symbol is RapidSymbolRoutine)
            {
                item.DelayPopulate = true;
                item.Children.DisplayOrder = DisplayOrder.Chronological;
            }

            return item;
        }

        /// <summary>
        /// Adds one controller target symbol under parentNode. The symbol must match task, module
        /// and name exactly once; zero or several matches add nothing. It is also skipped if a
        /// child with the same module and name is already listed, so a target used by several
        /// instructions appears once.
        /// </summary>
        private void AddTarget(SynchTreeNode parentNode, string module, string name, IEnumerable<SymbolInfo> symbols, int img, string taskName)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            var candidates = symbols.Where(s => s.MatchTaskModuleAndName(taskName, module, name));
            if (candidates.Count() != 1)
            {
                return;
            }

            var sym = candidates.First();

            // The existing child's module and name are compared with the chosen symbol's URL
            // module and name.
            if (parentNode.Children.OfType<SynchTreeNode>().Any(s => sym.MatchModuleAndName(s.Module, s.Name)))
            {
                return;
            }

            parentNode.Children.Add(CreateSynchSymbol(module, sym, img));
        }

        // This method collects all symbols supplied and adds all procedures with parameter count == 0
        // (so that they can be synchronized using the path synch feature , not as data )
        private void AddProcedureSymbols(IEnumerable<RapidSymbol> symbols, SynchTreeNode pathsItem, string moduleName)
        {
            var procSyms = symbols.OfType<RapidSymbolProcedure>();

            foreach (var sym in procSyms)
            {
                // Procedures that take parameters cannot be synced as paths and are left out.
                if (sym.Parameters.Count > 0)
                {
                    continue;
                }

                pathsItem.Children.Add(CreateSynchSymbol(
                    moduleName,
                    new SymbolInfo { Local = sym.Local, Storage = null, Symbol = sym },
                    9
                ));
            }
        }

        // This method collects all symbols supplied and adds all data declarations to the target parent 
        // node if dataType matches
        private void AddDataDeclarationSymbols(IEnumerable<RapidSymbol> symbols, SynchTreeNode parentItem, string dataType, string moduleName, int img)
        {
            var ddList =
                symbols.OfType<RapidSymbolDataDeclaration>()
                .Where(s => s.Kind != RapidSymbolDataDeclarationKind.Alias)
                .Where(d => d.DataType.Equals(dataType, StringComparison.OrdinalIgnoreCase))
                .Where(s => !s.Name.Equals("tool0", StringComparison.OrdinalIgnoreCase))
                .Where(s => !s.Name.Equals("wobj0", StringComparison.OrdinalIgnoreCase))
                ;

            foreach (var dd in ddList)
            {
                // Array declarations are skipped, so only scalar data is offered.
                if (dd.NumDimensions > 0)
                {
                    continue;
                }

                var symInfo = new SymbolInfo
                {
                    Local = dd.Local,
                    Symbol = dd,
                    Storage = GetSymbolStorageType(dd)
                };

                parentItem.Children.Add(CreateSynchSymbol(moduleName, symInfo, img));
            }
        }

        /// <summary>
        /// Maps a declaration kind to the storage shown in the tree; macros are shown as VAR,
        /// aliases have no storage, and any other kind throws ArgumentException.
        /// </summary>
        private RapidStorageType? GetSymbolStorageType(RapidSymbolDataDeclaration dd)
        {
            switch (dd.Kind)
            {
                case RapidSymbolDataDeclarationKind.Constant:
                    return RapidStorageType.Const;
                case RapidSymbolDataDeclarationKind.TaskPersistent:
                    return RapidStorageType.TaskPers;
                case RapidSymbolDataDeclarationKind.Persistent:
                    return RapidStorageType.Pers;
                case RapidSymbolDataDeclarationKind.Variable:
                    return RapidStorageType.Var;
                case RapidSymbolDataDeclarationKind.Macro:
                    return RapidStorageType.Var;
                // Alias declarations are presented without storage
                case RapidSymbolDataDeclarationKind.Alias:
                    return null;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// In task-context mode only the context's own task counts; otherwise the task list cached
        /// by the controller connection is searched by name, case-insensitively.
        /// </summary>
        private bool TasksExistInController(string taskName)
        {
            if (_root is RapidTaskContext)
            {
                return string.Equals(taskName, ((RapidTaskContext)_root).TaskUrl.TaskName, StringComparison.OrdinalIgnoreCase);
            }

            return _ctrl.GetControllerConnection().GetRetained().Rapid.Tasks.Any(t => t.Name.Equals(taskName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Builds the node for one controller task from its RAPID symbol table. It waits for the
        /// base symbol table, appends the task's symbols to _allSymbols, then lists per module the
        /// tooldata, work objects and parameterless procedures. The three groups are attached after
        /// they are filled, in the order DoSynch expects.
        /// </summary>
        private async Task<WpfTreeNode> CreateControllerTaskItem(RsTask task)
        {
            var taskItem = new SynchTreeNode(task.Name, 1)
            {
                Tag = task,
                StartExpanded = true
            };

            var toolsItem = new SynchTreeNode(ControllerResource.TOOLDATA, 2)
            {
                StartExpanded = true
            };
            toolsItem.Children.DisplayOrder = DisplayOrder.Chronological;
            var wobjsItem = new SynchTreeNode(ControllerResource.WORKOBJECT, 6)
            {
                StartExpanded = true
            };
            wobjsItem.Children.DisplayOrder = DisplayOrder.Chronological;
            var pathsItem = new SynchTreeNode(String.Format("{0} & {1}", ControllerResource.PATHS, ControllerResource.TARGETS), 8)
            {
                StartExpanded = true
            };
            pathsItem.Children.DisplayOrder = DisplayOrder.Chronological;
            var taskCtx = GetTaskContext(task);

            await taskCtx.BaseSymbolTableComplete;

            var allTaskSym = taskCtx.SymbolTable.GetAllTaskSymbols()
                .ToList()
                .Select(d => new SymbolInfo { Symbol = d }).ToList();

            if (_allSymbols == null)
            {
                _allSymbols = allTaskSym;
            }
            else
            {
                // Symbols of earlier tasks are kept, so _allSymbols ends up holding every task
                // built so far; later lookups filter by task name.
                _allSymbols = _allSymbols.Concat(allTaskSym).ToList();
            }

            IEnumerable<string> modules;
            if (_root is RapidTaskContext)
            {
                // In task-context mode the modules are the context's code documents, so
                // _skipSystemModules is not applied here.
                modules = taskCtx.GetCodeDocuments().Select(d => d.CurrentSnapshot.GetModuleName());
            }
            else
            {
                IEnumerable<RobModuleInfo> moduleInfos = await _ctrl.GetControllerConnection().Rapid.GetModules(task.Name);

                if (_skipSystemModules)
                {
                    moduleInfos = moduleInfos.Where(m => !m.IsSystemModule);
                }

                modules = moduleInfos.Select(m => m.Name);
            }

            foreach (var moduleName in modules)
            {
                // Symbols without a valid RAPID URL are dropped before the URL is parsed for the
                // task and module match.
                var symbols = _allSymbols.Where(s => s.Symbol.Url.IsValidRapidUrl).Where(s => s.MatchTaskAndModule(task.Name, moduleName)).Select(s => s.Symbol).ToList();

                var ma = await TryGetModuleAttributes(task.Name, moduleName);

                // System modules are left out here even when _skipSystemModules is false; modules
                // whose attributes cannot be read are kept.
                if (ma?.HasFlag(RobModuleAttributes.SysModule) != true)
                {
                    _modules.Add(new Tuple<string, string>(task.Name, moduleName));

                    AddDataDeclarationSymbols(symbols, toolsItem, "tooldata", moduleName, 3);
                    AddDataDeclarationSymbols(symbols, wobjsItem, "wobjdata", moduleName, 5);
                    AddProcedureSymbols(symbols, pathsItem, moduleName);
                }
            }

            taskItem.Children.Add(toolsItem);
            taskItem.Children.Add(wobjsItem);
            taskItem.Children.Add(pathsItem);

            return taskItem;
        }

        /// <summary>
        /// Adds controller task nodes under ctrlNode; only tasks that also exist in the station,
        /// matched case-insensitively, are added, because syncing needs the station RsTask.
        /// </summary>
        private async Task AddControllerTasks(SynchTreeNode ctrlNode)
        {
            if (_root is RapidTaskContext)
            {
                var taskName = ((RapidTaskContext)_root).TaskUrl.TaskName;

                var task = _ctrl.Tasks.FirstOrDefault(t => t.Name.Equals(taskName, StringComparison.OrdinalIgnoreCase));

                // In task context mode the station is expected to have a task of the same name; a
                // missing one is reported and left out of the tree.
                if (task == null)
                {
                    Logger.AddMessage(new LogMessage(String.Format(ControllerResource.TASK_EXISTS, taskName), LogMessageSeverity.Warning));
                    return;
                }

                var taskItem = await CreateControllerTaskItem(task);
                ctrlNode.Children.Add(taskItem);
            }
            else
            {
                var c = _ctrl.GetControllerConnection();
                // Without a controller connection no task nodes are added.
                if (c is null) return;
                var rapidTasks = await c.Rapid.GetTasks();
                // Tasks are added in the order the controller reports them; each one missing from
                // the station is reported and left out.
                for (int i = 0; i < rapidTasks.Length; i++)
                {
                    var taskInfo = rapidTasks[i];

                    var task = _ctrl.Tasks.FirstOrDefault(t => t.Name.Equals(taskInfo.Name, StringComparison.OrdinalIgnoreCase));

                    if (task != null)
                    {
                        var taskItem = await CreateControllerTaskItem(task);
                        ctrlNode.Children.Add(taskItem);
                    }
                    else
                    {
                        Logger.AddMessage(new LogMessage(String.Format(ControllerResource.TASK_EXISTS, taskInfo.Name), LogMessageSeverity.Warning));
                    }
                }
            }
        }

        /// <summary>
        /// Adds a node for every station task of the controller and opens the controller node if
        /// any task node opened.
        /// </summary>
        private async Task AddStationTasksAsync(SynchTreeNode ctrlNode)
        {
            foreach (RsTask task in _ctrl.Tasks)
            {
                WpfTreeNode taskItem = await CreateStationTaskItemAsync(task);
                ctrlNode.Children.Add(taskItem);

                if (taskItem.IsExpanded)
                {
                    ctrlNode.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Forms the "module/name" key used by the sync operation, for example Module "MainModule"
        /// and Name "Path_10" give "MainModule/Path_10"; it is null for other node types.
        /// </summary>
        private string GetID(RsTask task, object p)
        {
            if (p is SynchTreeNode synchTreeNode)
            {
                return synchTreeNode.Module + "/" + synchTreeNode.Name;
            }

            return null;
        }

        /// <summary>
        /// Only one RobApi error code has a user message; every other code gives an empty string,
        /// which SynchronizeAsync does not log.
        /// </summary>
        private string TranslateRobApiException(RobApiException robApiException)
        {
            switch (robApiException.RobHResult)
            {
                case RobHResult.FileAccessNotBackupAndRestore:
                    return ControllerResource.SYNC_TO_VC_URL_ERROR;
            }
            return String.Empty;
        }

        /// <summary>
        /// Fills _allModules, the module choices for station items, when syncing toward the
        /// controller; toward the station it does nothing. It needs _ctrl and throws
        /// InvalidOperationException without it.
        /// </summary>
        private async Task PopulateModules()
        {
            if (_syncDirection == SyncDirection.ToStation)
            {
                return;
            }

            if (_ctrl == null)
            {
                throw new InvalidOperationException();
            }

            if (_root is RapidTaskContext)
            {
                // In task-context mode the code document names are added as they are, with no
                // duplicate check, and the configured default modules below are not added.
                _allModules.AddRange(((RapidTaskContext)_root).GetCodeDocuments().Select(d => d.CurrentSnapshot.GetModuleName()));
                return;
            }

            foreach (var task in _ctrl.Tasks)
            {
                try
                {
                    var moduleObjs = await _ctrl.GetControllerConnection().Rapid.GetModules(task.Name);
                    foreach (var moduleObj in moduleObjs)
                    {
                        if (_allModules.Contains(moduleObj.Name) == false)
                        {
                            // Attributes are read only for names not yet listed; an exception here
                            // ends the loop for this task, is logged, and the next task still
                            // runs.
                            var attributes = await _ctrl.GetControllerConnection().Rapid.GetModuleAttributes(task.Name, moduleObj.Name);
                            if (!(attributes.HasFlag(RobModuleAttributes.SysModule)))
                            {
                                _allModules.Add(moduleObj.Name);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ApplicationLogger.LogException(ex, false);
                }
            }

            // The four configured default module names for paths, targets, tooldata and work
            // objects are then added when missing, so they can be chosen even if no controller
            // task has them yet.
            string dataPathModule = (string)Options.GetValue("RobotStudio", "SyncDataPath.ModuleName");
            if (_allModules.Contains(dataPathModule) == false)
            {
                _allModules.Add(dataPathModule);
            }

            dataPathModule = (string)Options.GetValue("RobotStudio", "SyncDataTarget.ModuleName");
            if (_allModules.Contains(dataPathModule) == false)
            {
                _allModules.Add(dataPathModule);
            }

            dataPathModule = (string)Options.GetValue("RobotStudio", "SyncDataToolData.ModuleName");
            if (_allModules.Contains(dataPathModule) == false)
            {
                _allModules.Add(dataPathModule);
            }

            dataPathModule = (string)Options.GetValue("RobotStudio", "SyncDataWorkObject.ModuleName");
            if (_allModules.Contains(dataPathModule) == false)
            {
                _allModules.Add(dataPathModule);
            }
        }

        /// <summary>
        /// Syncs everything of a controller in one call: builds the tree without system modules,
        /// sets the root check state to true, and syncs the controller node, the first child of the
        /// root.
        /// </summary>
        public static async Task SyncAll(RsIrc5Controller ctrl, SyncDirection dir)
        {
            using (var helper = new SynchHelper(ctrl, dir, true))
            {
                var root = new WpfCheckedTreeNode();
                await helper.PopulateList(root);

                root.IsChecked = true;

                await helper.SynchronizeAsync(root.Children.First());
            }
        }

        /// <summary>
        /// This method populates the checked tree that 
        /// is used to perform the synching.
        /// </summary>
        /// <param name="root"></param>
        public async Task PopulateList(WpfTreeNode root)
        {
            Cursor.Current = Cursors.WaitCursor;

            // _ctrl is resolved here, which is why PopulateList must precede any synchronization.
            _ctrl = GetController(_root);
            if (_ctrl == null)
                return;

            var ctrlNode = new SynchTreeNode(GetSystemName(_ctrl), 0)
            {
                StartExpanded = true
            };

            root.Children.Add(ctrlNode);

            // Toward the controller the tree comes from station data and the module choices are
            // read afterwards; toward the station it comes from the controller's symbols and the
            // module list stays empty.
            if (_syncDirection == SyncDirection.ToController)
            {
                await AddStationTasksAsync(ctrlNode);
                await PopulateModules();
            }
            else
            {
                await AddControllerTasks(ctrlNode);
            }

            // Each task node with an RsTask tag gets a program check when a connection exists; any
            // false result sets RapidErrorsDetected, and exceptions from the check are ignored.
            foreach (var taskNode in ctrlNode.Children)
            {
                var task = taskNode.Tag as RsTask;
                if (task != null && _ctrl.GetControllerConnection() != null)
                {
                    try
                    {
                        if (!await RapidDebugManager.CheckProgram(_ctrl.GetControllerConnection(), task.Name, false, false))
                        {
                            RapidErrorsDetected = true;
                        }
                    }
                    catch { }
                }
            }

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Runs DoSynch with a progress bar and start and summary log messages, and returns its
        /// result, or false when it throws. The finally block always removes the bar and logs the
        /// summary from the messages gathered so far, even after an exception.
        /// </summary>
        public async Task<bool> SynchronizeAsync(WpfTreeNode root)
        {
            var logMessageList = new List<SyncLogMessage>();

            try
            {
                ProgressPane.SetupProgressBar(string.Empty, false);

                if (_syncDirection == SyncDirection.ToController)
                {
                    Logger.AddMessage(new LogMessage(string.Format(ControllerResource.SYNC_TO_VC_STARTED, _ctrl.ToString()), "Rapid"));
                }
                else
                {
                    Logger.AddMessage(new LogMessage(string.Format(ControllerResource.SYNC_TO_STATION_STARTED, _ctrl.ToString()), "Rapid"));
                }

                return await DoSynch(root, logMessageList);
            }
            catch (RobApiException ex)
            {
                // Only RobApi errors with a known translation are shown to the user; others end
                // the sync silently with false.
                var logMessage = TranslateRobApiException(ex);
                if (!string.IsNullOrEmpty(logMessage))
                {
                    Logger.AddMessage(new LogMessage(logMessage, LogMessageSeverity.Error));
                }
                return false;
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
                return false;
            }
            finally
            {
                ProgressPane.RemoveProgressBar();

                var messages = logMessageList.ToArray();

                var syncSeverity = SyncLogMessageSeverity.Info;
                // The summary uses the highest severity among the collected messages by enum
                // order, starting from Info; for example Info and Warning messages give Warning.
                foreach (var msg in messages)
                {
                    if (msg.Severity > syncSeverity)
                        syncSeverity = msg.Severity;
                }

                var messageCompleted = string.Format(_syncDirection == SyncDirection.ToController ? ControllerResource.SYNC_TO_VC_COMPLETED : ControllerResource.SYNC_TO_STATION_COMPLETED, _ctrl.ToString());
                var messageFailed = string.Format(_syncDirection == SyncDirection.ToController ? ControllerResource.SYNC_TO_VC_COMPLTED_ERRORS : ControllerResource.SYNC_TO_STATION_COMPLETED_ERRORS, _ctrl.ToString());

                LogSyncResult(messages, syncSeverity, messageCompleted, messageFailed);
            }
        }

        /// <summary>
        /// Maps the sync severity to the log severity, with anything above Warning becoming Error,
        /// and picks the failed text only for Error; the collected messages are attached to the
        /// entry.
        /// </summary>
        private static void LogSyncResult(SyncLogMessage[] messages, SyncLogMessageSeverity syncSeverity, string msgCompleted, string msgFailed)
        {
            LogMessageSeverity severity = LogMessageSeverity.Information;
            switch (syncSeverity)
            {
                case SyncLogMessageSeverity.Info:
                    severity = LogMessageSeverity.Information;
                    break;
                case SyncLogMessageSeverity.Warning:
                    severity = LogMessageSeverity.Warning;
                    break;
                default:
                    severity = LogMessageSeverity.Error;
                    break;
            }
            Logger.AddMessage(
                new RapidSyncLogMessage(
                    severity == LogMessageSeverity.Error ? msgFailed : msgCompleted,
                    messages,
                    severity
                ));
        }

        /// <summary>
        /// When the controller is running, writes persistent values back to their modules for every
        /// module holding a checked item of this task. Module names are deduplicated
        /// case-insensitively and each call runs while holding the Edit mastership. A null task
        /// node or no connection makes it return at once.
        /// </summary>
        private async Task UpdatePersistentData(SynchTreeNode taskNode)
        {
            var conn = _ctrl?.GetControllerConnection();
            if (conn == null || taskNode == null)
            {
                return;
            }

            try
            {
                if (conn.GetRetained().Rapid.ControllerExecutionState == RobControllerExecutionState.Running)
                {
                    // Checked items are taken one level below the groups of the task node, so the
                    // same group layout as in DoSynch is assumed.
                    var modules = taskNode
                        .Children.SelectMany(group => group.Children.OfType<WpfCheckedTreeNode>().Where(i => i.IsChecked == true))
                        .OfType<SynchTreeNode>().Select(i => i.Module).Distinct(StringComparer.OrdinalIgnoreCase);
                    foreach (var module in modules)
                    {
                        try
                        {
                            await conn.MastershipHelper.ExecuteWithResourceAsync(
                                RobMastershipResource.Edit,
                                async () => { await conn.Rapid.TrySyncPers(taskNode.Name, module); },
                                true);
                        }
                        catch (RobApiException ex)
                        {
                            // This one RobApi result is not logged; any other failure for a module
                            // is logged and the next module is still processed.
                            if (ex.RobHResult != RobHResult.FromWin32Error101E)
                            {
                                ApplicationLogger.LogException(ex, false);
                            }
                        }
                        catch (Exception ex)
                        {
                            ApplicationLogger.LogException(ex, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex, false);
            }
        }

        /// <summary>
        /// Turns a storage kind into its RAPID keyword, for example TaskPers gives "TASK PERS";
        /// None and unknown values give an empty string.
        /// </summary>
        internal static string StoreString(RapidStorageType store)
        {
            switch (store)
            {
                case RapidStorageType.Const: return "CONST";
                case RapidStorageType.None: return String.Empty;
                case RapidStorageType.Pers: return "PERS";
                case RapidStorageType.TaskPers: return "TASK PERS";
                case RapidStorageType.Var: return "VAR";
                default: return String.Empty;
            }
        }

        /// <summary>
        /// The reverse of StoreString; matching is exact and case-sensitive, so "pers" or any
        /// unknown text gives None, as does a null or empty string.
        /// </summary>
        internal static RapidStorageType StoreType(string store)
        {
            if (string.IsNullOrEmpty(store))
            {
                return RapidStorageType.None;
            }

            if (store.Equals("CONST", StringComparison.Ordinal))
            {
                return RapidStorageType.Const;
            }

            if (store.Equals("PERS", StringComparison.Ordinal))
            {
                return RapidStorageType.Pers;
            }

            if (store.Equals("TASK PERS", StringComparison.Ordinal))
            {
                return RapidStorageType.TaskPers;
            }

            if (store.Equals("VAR", StringComparison.Ordinal))
            {
                return RapidStorageType.Var;
            }

            return RapidStorageType.None;
        }
    }
}

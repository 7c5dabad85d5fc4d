/*
 * Hosts a tree view listing objects to synchronize in one direction, with a SynchHelper building
 * and driving it. Init must run first: it creates the helper and tree model, fills the root,
 * schedules a column-width adjustment, and hooks lazy child population and disposal on unload.
 * DoSynchAsync then hands the first top-level node to the helper. The click and selection handlers
 * copy an edit made on one row to the other selected rows that can take it, so several nodes can
 * be changed together.
 */
using ABB.Robotics.RobotStudio.Stations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ValleTia.Controller
{
	/// <summary>
	/// Interaction logic for SynchTreeCtrl.xaml
	/// </summary>
	[DesignTimeVisible(false)]
	public partial class SynchTreeCtrl : UserControl
	{
		private SynchHelper _synchHelper;
		/// <summary>
		/// Lets only one populate run at a time, so overlapping expand requests reach the helper
		/// one after another.
		/// </summary>
		private readonly SemaphoreSlim _populateSemaphore = new SemaphoreSlim(1, 1);

		private SyncDirection _syncDirection;
		private ABB.Robotics.RobotStudio.UI.WpfTreeModel _model;

		public SynchTreeCtrl()
		{
			InitializeComponent();
		}

		public async Task Init(object obj, SyncDirection dir) {
			_syncDirection = dir;
			_synchHelper = new SynchHelper(obj, _syncDirection, false);

			_model = new ABB.Robotics.RobotStudio.UI.WpfTreeModel();
			_treeView.TreeModel = (RobotStudio.API.Internal.TreeModel)_model;

			await _synchHelper.PopulateList(_model.Root);
			await Task.Delay(100);
			
			// Posting defers the resize until pending work on the current context has run, after
			// the short delay that follows filling the tree.
			SynchronizationContext.Current.Post(_ => _treeView.AdjustColumnWidths(false), null);

			// Nothing awaits this async handler, so exceptions are logged here instead of
			// propagating, and finally returns the semaphore slot after a failure.
			_model.Populate += async pathNode => {
				try {
					await _populateSemaphore.WaitAsync();
					await _synchHelper.PopulatePathTargets(pathNode as SynchTreeNode);
				} catch (Exception e) {
					ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(e, true);
				} finally {
					_populateSemaphore.Release();
				}
			};
			// Disposes the helper when the control is unloaded. A failure is logged without
			// rethrowing.
			Unloaded += (s, e) => {
				try {
					_synchHelper.Dispose();
				} catch (Exception x) {
					ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(x, false);
				}
			};
		}
		public Task DoSynchAsync() {
			// Starts from the first child of the model root, so Init must have completed before
			// this is called.
			return _synchHelper.SynchronizeAsync(((ABB.Robotics.RobotStudio.UI.WpfTreeNode)_model.Root).Children.First());
		}

		private SynchTreeNode GetNode(object sender) {
			return _treeView.GetObjectFromElement(sender) as SynchTreeNode;
		}
		public SynchHelper SynchHelper {
			get { return _synchHelper; }
		}

		private void Synchronize_Click(object sender, RoutedEventArgs e) {
			var node = GetNode(sender);
			if (node == null)
				return;
			var nodes = _treeView.TreeModel.GetSelectedObjects().Cast<SynchTreeNode>();
			// An edit is mirrored only when the row the user touched is itself part of the current
			// selection. Otherwise only that row changes.
			if (!nodes.Contains(node))
				return;
			// The check state is copied to selected siblings only, meaning nodes with the same
			// parent.
			foreach (var node2 in nodes.Where(n2 => n2 != node && n2.Parent == node.Parent)) {
				node2.IsChecked = node.IsChecked;
			}
		}
		private void ModuleCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			var node = GetNode(sender);
			if (node == null)
				return;
			IEnumerable<SynchTreeNode> nodes = _treeView.TreeModel.GetSelectedObjects().Cast<SynchTreeNode>();
			if (!nodes.Contains(node))
				return;
			// Only nodes using the same module template receive the module. If the Module setter
			// rejects a name (ValidateModule throws ArgumentException), that node is skipped and
			// the loop continues.
			foreach (var node2 in nodes.Where(n2 => n2 != node && n2.ModuleTemplate == node.ModuleTemplate)) {
				try {
					node2.Module = node.Module;
				} catch { }
			}
		}
		private void StorageCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			var node = GetNode(sender);
			if (node == null)
				return;
			IEnumerable<SynchTreeNode> nodes = _treeView.TreeModel.GetSelectedObjects().Cast<SynchTreeNode>();
			if (!nodes.Contains(node))
				return;
			// Storage is copied only to nodes whose own storage choices include the chosen value.
			foreach (var node2 in nodes.Where(n2 => n2 != node && n2.StorageTemplate == node.StorageTemplate && n2.StorageStrings.Contains(node.StorageString))) {
				node2.StorageString = node.StorageString;
			}
		}
		private void Inline_Click(object sender, RoutedEventArgs e) {
			var node = GetNode(sender);
			if (node == null)
				return;
			IEnumerable<SynchTreeNode> nodes = _treeView.TreeModel.GetSelectedObjects().Cast<SynchTreeNode>();
			if (!nodes.Contains(node))
				return;
			// Inline is copied only where the inline option is enabled and its control is shown.
			foreach (var node2 in nodes.Where(n2 => n2 != node && n2.InlineEnabled && n2.InlineVisible == Visibility.Visible)) {
				node2.Inline = node.Inline;
			}
		}
		private void Local_Click(object sender, RoutedEventArgs e) {
			var node = GetNode(sender);
			if (node == null)
				return;
			IEnumerable<SynchTreeNode> nodes = _treeView.TreeModel.GetSelectedObjects().Cast<SynchTreeNode>();
			if (!nodes.Contains(node))
				return;
			// Local is copied only where the local option is enabled and its control is shown.
			foreach (var node2 in nodes.Where(n2 => n2 != node && n2.LocalEnabled && n2.LocalVisible == Visibility.Visible)) {
				node2.Local = node.Local;
			}
		}
	}
}

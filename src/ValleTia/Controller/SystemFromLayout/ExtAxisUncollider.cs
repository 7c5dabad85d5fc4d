/*
 * Detects and repairs clashes after a configuration change adds one external axis to a controller.
 * ResolveExtAxisCollisionsAsync snapshots the MOC drive-unit and logical-axis assignments, runs
 * the caller's change, reads them again, and isolates the single new joint and drive system by
 * difference. If a new entry reuses a logical axis or drive unit already in the snapshot, it is
 * rewritten to the first free value while configuration mastership is held. An instance serves
 * only one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RobotStudio.Services.RobApi;

namespace ValleTia.Controller.SystemFromLayout
{
	internal class ExtAxisUncollider
	{
		const string MOC = "MOC";
		const string DRIVE_SYSTEM = "DRIVE_SYSTEM";
		const string JOINT = "JOINT";
		const string USE_DRIVE_UNIT = "USE_DRIVE_UNIT";
		const string LOGICAL_AXIS = "LOGICAL_AXIS";

		private readonly RobControllerConnection _connection;
		/// <summary>
		/// Snapshots taken before the change; a non-null value marks the object as already used.
		/// </summary>
		private Dictionary<string, string> _snapDriveSystem; 
		private Dictionary<string, string> _snapJoint; 

		public ExtAxisUncollider(RobControllerConnection connection)
		{
			_connection = connection;
		}

		public async Task ResolveExtAxisCollisionsAsync(Func<Task> CfgModification)
		{
			if (CfgModification == null)
			{
				throw new ArgumentException("CfgModification");
			}
			// The check uses the snapshot field, so a second call throws even if the first call
			// failed after taking its snapshot.
			if (_snapDriveSystem != null)
			{
				throw new InvalidOperationException("Not valid to reuse this object.");
			}
			// The snapshot must come before the caller's change; otherwise the difference in
			// ResolveAsync would find no new entry.
			await SnapshotAsync();

			await CfgModification();
			await ResolveAsync();
		}

		private async Task SnapshotAsync() 
		{
			_snapDriveSystem = await GetDriveSystem();
			_snapJoint = await GetJoint();
		}

		private async Task<Dictionary<string, string>> GetDriveSystem()
		{
			IEnumerable<string> driveSystemsUseDrives;
			// From version 6.8.0 on, drive-system names come from each joint's use_drive_system
			// value; earlier, the DRIVE_SYSTEM instance names are used directly. Duplicate names
			// collapse into one dictionary key.
			if (_connection.CheckVersion(6, 8, 0))
			{
				string[] instanceNames = await _connection.Configuration.TryGetInstanceNames(MOC, JOINT);
				driveSystemsUseDrives = await Task.WhenAll(
					instanceNames.Select(j => _connection.Configuration.TryGetAttributeValue(MOC, JOINT, j, "use_drive_system", true)));
			}
			else
			{
				driveSystemsUseDrives = await _connection.Configuration.TryGetInstanceNames(MOC, DRIVE_SYSTEM);
			}
			var attributes = new Dictionary<string, string>();
			foreach (var instance in driveSystemsUseDrives)
			{
				var driveSystem = await _connection.Configuration.TryGetAttributeValue(MOC, DRIVE_SYSTEM, instance, USE_DRIVE_UNIT, true);
				if (driveSystem != null)
				{
					attributes[instance] = driveSystem;
				}
			}

			return attributes;
		}

		private async Task<Dictionary<string, string>> GetJoint()
		{
			string[] instances = await _connection.Configuration.TryGetInstanceNames(MOC, JOINT);
			var attributes = new Dictionary<string, string>();
			foreach (var instance in instances)
			{
				var driveSystem = await _connection.Configuration.TryGetAttributeValue(MOC, JOINT, instance, LOGICAL_AXIS, true);
				if (driveSystem != null)
				{
					attributes[instance] = driveSystem;
				}
			}
			return attributes;
		}

		private async Task ResolveAsync()
		{
			var driveSystem = await GetDriveSystem();
			var joint = await GetJoint();

			// Throws only when neither table grew by exactly one entry; e.g. drive systems going
			// 2→3 while joints go 3→5 passes this check and is judged below.
			if (driveSystem.Count != _snapDriveSystem.Count + 1 && joint.Count != _snapJoint.Count + 1)
			{
				throw new ApplicationException("Too many new instances");
			}

			// Except compares whole key/value pairs, so an existing instance whose value changed
			// also counts as new.
			var newJoint = joint.Except(_snapJoint);
			var newDriveSystem = driveSystem.Except(_snapDriveSystem);

			if (newJoint.Count() != 1 || newDriveSystem.Count() != 1)
			{
				throw new ApplicationException("Too many changed instances");
			}
			var newLogicalAxis = newJoint.First().Value;
			// A clash means the new joint's logical-axis string equals one already held in the
			// snapshot.
			if (LogicalAxisCollision(newLogicalAxis, _snapJoint))
			{
				await _connection.MastershipHelper.ExecuteWithResourceAsync(RobMastershipResource.Configuration, async () =>
					{
						await RemapLogicalAxis(newJoint.First().Key);
					}, true);
			}
			var pair = newDriveSystem.First();
			if (DriveUnitCollision(pair.Value, _snapDriveSystem))
			{
				await _connection.MastershipHelper.ExecuteWithResourceAsync(RobMastershipResource.Configuration, async () =>
					{
						await RemapDriveUnit(newDriveSystem.First().Key);
					}, true);
			}
		}

		private Task RemapDriveUnit(string instanceName)
		{
			var previousDriveSystems = _snapDriveSystem.Select(d => d.Value);
			// Takes the first candidate not used in the snapshot, e.g. if the snapshot uses M7DM1,
			// the result is M8DM1; if all three are taken, the method throws.
			string driveToUse = new[] {"M7DM1", "M8DM1", "M9DM1"}.Except(previousDriveSystems).FirstOrDefault();
			if (driveToUse != null)
			{
				return _connection.Configuration.SetAttributeValue(MOC, DRIVE_SYSTEM, instanceName, USE_DRIVE_UNIT, driveToUse);
			}

			throw new Exception("Could not find a free drive unit");
		}

		private bool DriveUnitCollision(string driveUnit, Dictionary<string, string> preDriveSystem)
		{
			return preDriveSystem.ContainsValue(driveUnit);
		}

		private Task RemapLogicalAxis(string instanceName)
		{
			// Evaluated lazily, so the values are parsed again on each Contains; a non-numeric
			// snapshot value makes int.Parse throw here.
			var snapshotLogicalAxis = _snapJoint.Select(j => int.Parse(j.Value));
			// Picks the lowest axis from 7 to 12 that is absent from the snapshot, e.g. {7, 8}
			// gives 9.
			for (int logicalAxis = 7; logicalAxis <= 12; logicalAxis++)
			{
				if (!snapshotLogicalAxis.Contains(logicalAxis))
				{
					return _connection.Configuration.SetAttributeValue(
						MOC, JOINT, instanceName, LOGICAL_AXIS, logicalAxis);
				}
			}

			throw new Exception("Could not find a free logical axis");
		}

		private bool LogicalAxisCollision(string logicalAxis, Dictionary<string, string> preJoint)
		{
			return preJoint.ContainsValue(logicalAxis);
		}
	}
}

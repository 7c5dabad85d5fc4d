/*
 * Answers drive and mechanism counting questions for a system-from-layout model. It classifies
 * mechanism model names through a MechanismHelperGandalf tied to the model's version. Model must
 * be set before any count method is called, since both the model and the helper are read from it.
 */
using System;
using System.Linq;
using RobotStudio.Services.Systems;

namespace ValleTia.Controller.SystemFromLayout
{
	public class ModelHelperGandalf : IModelHelper
	{
		private Model.ISystemFromLayoutModel _model;

		public ModelHelperGandalf()
		{

		}

		public Model.ISystemFromLayoutModel Model
		{ 
			get
			{
				return _model;
			}
			set
			{
				_model = value;

				// Rebuilds the helper only when the version changes; a null helper yields null
				// here, so the first assignment creates one unless the version is also null.
				if (_model.RobotWareInfo.Version != MechHelper?.RwVersion)
				{
					MechHelper = new MechanismHelperGandalf(_model.RobotWareInfo.Version);
				}
			}
		}

		internal MechanismHelperGandalf MechHelper { get; set; }

		public int GetTcpRobotCount()
		{
			return CountMechanisms(MechHelper.IsRobot);
		}

		private int CountMechanisms(Predicate<string> pred)
		{
			return Model.GetMechanisms().Where(m => pred(m.ModelName)).Count();
		}


		public int GetPaintRobotCount()
		{
			return CountMechanisms(m => MechHelper.IsPaintRobot(m));
		}

		public int GetDynamicTracksCount(Model.SystemFromLayoutTask task)
		{
			return task.Count(m => MechHelper.IsDynamicTrack(m.ModelName));
		}

		public int GetPositionersDriveCount(Model.SystemFromLayoutTask task)
		{

			// Groups by model name so each positioner type is counted once along with its
			// multiplicity, e.g. two identical units give one call with 2.
			return task
				.GroupBy(m => m.ModelName)
				.Where(g => MechHelper.IsPositioner(g.Key))
				.Sum(g => GetPositionerDriveCount(g.First(), g.Count()));
		}

		private int GetPositionerDriveCount(MechanismFacade mech, int multiplicity)
		{
			if (Model.RobotWareInfo.Version.Major < 7)
			{
				if (MechHelper.HasOption(mech.ModelName, "abb.robotics.positioner.mtd.positioners.irbp_b"))
				{
					//turbopositioner
					return MAX_DRIVES_PER_TURBO * multiplicity;
				}
				if (MechHelper.HasOption(mech.ModelName, "abb.robotics.positioner.mtd.positioners.irbp_d"))
				{
					//orbitalpositioner
					return MAX_DRIVES_PER_ORBITAL * multiplicity;
				}
				if (MechHelper.HasOption(mech.ModelName, "abb.robotics.positioner.mtd.positioners.irbp_a"))
				{
					//2-axis positioner
					return MAX_DRIVES_PER_2_PAIRS * ((multiplicity + 1) / 2);
				}
				if (MechHelper.HasOption(mech.ModelName, "abb.robotics.positioner.mtd.positioners.irbp_l"))
				{
					//1-axis positioner
					return (multiplicity + 1) / 2;
				}
			}

			//default use no of joints.
		    return mech.GetActiveJoints().Length * multiplicity;
		}

		private const int MAX_DRIVES_PER_TURBO = 3;
		private const int MAX_DRIVES_PER_ORBITAL = 3;
		private const int MAX_DRIVES_PER_2_PAIRS = 2;
		private const int NO_OF_ADDITIONAL_DRIVES = 3;

		public int GetAdditionalDriveCount(Model.SystemFromLayoutTask task)
		{
			if (Model.RobotWareInfo.Version.Major < 7)
			{
				return NO_OF_ADDITIONAL_DRIVES;
			}

			// Prefers the first robot, falling back to the first dynamic track whose type string
			// is "transfer".
			MechanismFacade mech = task.FirstOrDefault(m => MechHelper.IsRobot(m.ModelName))
				?? task.FirstOrDefault(m => MechHelper.IsDynamicTrack(m.ModelName) && MechHelper.GetTypeString(m.ModelName) == "transfer");

			// One-based task number; a task that is not in Model.Tasks gives 0.
			int taskNo = Model.Tasks.IndexOf(task) + 1;
			if (mech == null)
			{
				return 0;
			}

			return MechHelper.GetAdditionalDriveCount(mech.ModelName, taskNo);
		}

		public ExternalAxisType GetExternalAxisType(MechanismFacade mech)
		{

			if (MechHelper.IsTrack(mech.ModelName) || MechHelper.IsDynamicTrack(mech.ModelName))
			{
				return ExternalAxisType.Track;
			}

			if (MechHelper.IsPositioner(mech.ModelName))
			{
				return ExternalAxisType.Irbp;
			}

			return ExternalAxisType.Invalid;
		}
	}
}

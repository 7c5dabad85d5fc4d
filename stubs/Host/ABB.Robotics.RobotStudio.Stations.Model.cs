// Stand-in for the host program's API: the station object model (station, components, parts, mechanisms, attachments, signals).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.Math;
using ValleTia.GUISupport;

namespace ABB.Robotics.RobotStudio.Stations
{
	/// <summary>Placement of an object: Matrix relative to its parent component, GlobalMatrix in the station.</summary>
	public class Transform
	{
		readonly ProjectObject _owner;
		Matrix4 _matrix = Matrix4.Identity;

		public Transform(ProjectObject owner) { _owner = owner; }

		public Matrix4 Matrix
		{
			get => _matrix;
			set
			{
				_matrix = value;
				// Moving a mechanism or conveyor placed in a station moves its base frame.
				if ((_owner is Mechanism || _owner is Conveyor) && _owner.Parent is Station)
					ProjectObject.OnProjectObjectChanged(_owner, ProjectObjectChangeType.BaseFrameChanged);
			}
		}

		public Matrix4 GlobalMatrix
		{
			get => ParentGlobalMatrix * _matrix;
			set => Matrix = ParentGlobalMatrix.Inverse() * value;
		}

		Matrix4 ParentGlobalMatrix => (_owner?.Parent as GraphicComponent)?.Transform.GlobalMatrix ?? Matrix4.Identity;
	}

	/// <summary>Marks an external axis object of a controller helper.</summary>
	public interface IExternalAxis
	{
	}

	public enum ProjectObjectChangeType
	{
		BaseFrameChanged
	}

	public class ProjectObjectChangedEventArgs : EventArgs
	{
		public ProjectObjectChangedEventArgs(ProjectObject changedObject, ProjectObjectChangeType changeType)
		{
			ChangedObject = changedObject;
			ChangeType = changeType;
		}

		public ProjectObject ChangedObject { get; }
		public ProjectObjectChangeType ChangeType { get; }
	}

	public class ProjectObjectRemovedEventArgs : EventArgs
	{
		public ProjectObjectRemovedEventArgs(ProjectObject removedObject) { RemovedObject = removedObject; }
		public ProjectObject RemovedObject { get; }
	}

	/// <summary>A component of a station: a part, a group, a mechanism, a conveyor, …</summary>
	public class GraphicComponent : ProjectObject
	{
		public GraphicComponent() { Transform = new Transform(this); }

		public Transform Transform { get; }

		/// <summary>The library the component was loaded from; null if it was made in the station.</summary>
		public Project Library { get; set; }

		public virtual IEnumerable<GraphicComponent> ChildInstances => Children.OfType<GraphicComponent>();

		/// <summary>
		/// Builds the component a library template file describes. The stand-in reads no geometry: it
		/// gives a mechanism whose model name and library are those of the library file (the template's
		/// text replacements change nothing it keeps). Null when the template file does not exist.
		/// </summary>
		public static GraphicComponent ImportXml(string templateFile, string libraryFileName)
		{
			if (!File.Exists(templateFile))
				return null;
			string modelName = Path.GetFileNameWithoutExtension(libraryFileName);
			string libraryPath = Path.Combine(Path.GetDirectoryName(templateFile), libraryFileName);
			return new Mechanism
			{
				ModelName = modelName,
				Library = new Project { Name = modelName, FileInfo = new FileInfo(libraryPath) },
			};
		}

		public static Task<GraphicComponent> ImportXmlAsync(string templateFile, string libraryFileName, IDictionary<string, string> replacements) =>
			Task.FromResult(ImportXml(templateFile, libraryFileName));

		/// <summary>A copy of the component (placement, library and, for containers, copies of the contents) in no container.</summary>
		public GraphicComponent CopyInstance()
		{
			var copy = CreateCopy();
			copy.Name = Name;
			copy.Library = Library;
			copy.Transform.Matrix = Transform.Matrix;
			foreach (var a in Attributes)
				copy.Attributes.Add(a.Key, a.Value);
			return copy;
		}

		protected virtual GraphicComponent CreateCopy() => new GraphicComponent();

		internal void Detach() => Parent?.RemoveChild(this);
	}

	/// <summary>Collection of components.</summary>
	public class GraphicComponentCollection : ProjectObjectCollection<GraphicComponent>
	{
		public GraphicComponentCollection(ProjectObject owner) : base(owner) { }

		/// <summary>Removes the component; with removeAttachments, also the attachments it is part of.</summary>
		public bool Remove(GraphicComponent item, bool removeAttachments)
		{
			if (removeAttachments && item?.Parent is Station station)
				foreach (var a in station.Attachments.Where(a => a.AttachmentChild == item || a.AttachmentParent == item).ToList())
					station.Attachments.Remove(a);
			return Remove(item);
		}
	}

	public static class GraphicComponentEnumerable
	{
		/// <summary>All items and, depth first, what children() gives for each.</summary>
		public static IEnumerable<T> Descendants<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> children)
		{
			foreach (T item in source)
			{
				yield return item;
				var sub = children(item);
				if (sub != null)
					foreach (T d in sub.Descendants(children))
						yield return d;
			}
		}
	}

	public class GraphicComponentGroup : GraphicComponent
	{
		public GraphicComponentGroup() { GraphicComponents = new GraphicComponentCollection(this); }

		public GraphicComponentCollection GraphicComponents { get; }

		protected internal override IEnumerable<ProjectObject> Children => GraphicComponents;
		protected internal override bool RemoveChild(ProjectObject child) => child is GraphicComponent g && GraphicComponents.Remove(g);

		protected override GraphicComponent CreateCopy()
		{
			var copy = new GraphicComponentGroup();
			foreach (var c in GraphicComponents)
				copy.GraphicComponents.Add(c.CopyInstance());
			return copy;
		}
	}

	/// <summary>A component that holds a role object (e.g. a mechanism) and I/O signals.</summary>
	public class SmartComponent : GraphicComponent, IHasIOSignals
	{
		public SmartComponent()
		{
			IOSignals = new IOSignalCollection(this);
			IOSignals.SignalValueChanged += s => IOSignalValueChanged?.Invoke(this, new global::RobotStudio.Services.RobApi.IOSignalChangedEventArgs { Signal = s });
		}

		public ProjectObject RoleObject { get; set; }
		public IOSignalCollection IOSignals { get; }

		public event IOSignalChangedEventHandler IOSignalChanged;
		public event IOSignalChangedEventHandler IOSignalValueChanged;

		protected override GraphicComponent CreateCopy()
		{
			var copy = new SmartComponent { RoleObject = RoleObject };
			foreach (var s in IOSignals)
				copy.IOSignals.Add(new IOSignal(s.Name, s.SignalType) { Description = s.Description, AutoReset = s.AutoReset, ReadOnly = s.ReadOnly, UIVisible = s.UIVisible, MinValue = s.MinValue, MaxValue = s.MaxValue });
			return copy;
		}
	}

	/// <summary>Geometry body; Transformation places it in its part.</summary>
	public class Body
	{
		public Matrix4 Transformation { get; set; } = Matrix4.Identity;

		public Body Clone() => new Body { Transformation = Transformation };

		public void Transform(Matrix4 matrix) => Transformation = matrix * Transformation;
	}

	/// <summary>The bodies of a part at one level of detail.</summary>
	public class MeshPart
	{
		public List<Body> Bodies { get; } = new List<Body>();

		public void Transform(Matrix4 matrix)
		{
			foreach (var b in Bodies)
				b.Transform(matrix);
		}
	}

	public class Mesh
	{
		readonly Dictionary<global::RobotStudio.Services.Systems.DetailLevels, MeshPart> _levels = new Dictionary<global::RobotStudio.Services.Systems.DetailLevels, MeshPart>();

		/// <summary>Number of times the mesh was rebuilt after its bodies changed.</summary>
		public int BuildCount { get; private set; }

		public MeshPart Closest(global::RobotStudio.Services.Systems.DetailLevels level)
		{
			if (!_levels.TryGetValue(level, out MeshPart part))
				_levels[level] = part = new MeshPart();
			return part;
		}

		public void Rebuild() => BuildCount++;

		internal Mesh Copy()
		{
			var copy = new Mesh();
			foreach (var level in _levels)
				copy.Closest(level.Key).Bodies.AddRange(level.Value.Bodies.Select(b => b.Clone()));
			return copy;
		}
	}

	public class Part : GraphicComponent
	{
		public Mesh Mesh { get; private set; } = new Mesh();

		/// <summary>Loads a geometry file as a part of the active station.</summary>
		public static Part Load(string fileName)
		{
			if (!File.Exists(fileName))
				throw new FileNotFoundException(fileName);
			var part = new Part { Name = Path.GetFileNameWithoutExtension(fileName) };
			Station.ActiveStation?.GraphicComponents.Add(part);
			return part;
		}

		/// <summary>A copy (geometry and placement) in no container.</summary>
		public Part Copy()
		{
			var copy = new Part { Name = Name, Mesh = Mesh.Copy(), Library = Library };
			copy.Transform.Matrix = Transform.GlobalMatrix;
			return copy;
		}

		public void Delete() => Detach();

		protected override GraphicComponent CreateCopy() => new Part { Mesh = Mesh.Copy() };
	}

	[Flags]
	public enum KinematicsFlags
	{
		None = 0, Robot = 1, Boolean1 = 2, Scara = 4, Picker = 8, Palletizer = 16
	}

	public enum MechanismType
	{
		Robot, ExternalAxis, ExternalAxes, ExternalMechanicalUnit, Positioner, TrackMotion, Tool, ConstantTransformation,
		IndependentJointRobot, IndependentMovable, Meca, MechanicalDevice, RigidBody, TaskFrame,
		/// <summary>Another name of the robot mechanism.</summary>
		RobotArm = Robot
	}

	/// <summary>A link of a mechanism: holds the link's parts; its Matrix places it in the mechanism.</summary>
	public class MechanismLink : GraphicComponent, global::RobotStudio.API.Internal.IMechanismLink
	{
		public MechanismLink() { GraphicComponents = new GraphicComponentCollection(this); }

		public GraphicComponentCollection GraphicComponents { get; }

		protected internal override IEnumerable<ProjectObject> Children => GraphicComponents;
		protected internal override bool RemoveChild(ProjectObject child) => child is GraphicComponent g && GraphicComponents.Remove(g);

		protected override GraphicComponent CreateCopy()
		{
			var copy = new MechanismLink();
			foreach (var c in GraphicComponents)
				copy.GraphicComponents.Add(c.CopyInstance());
			return copy;
		}
	}

	public struct Flange
	{
		public Flange(string name, MechanismLink link, Matrix4 offset)
		{
			Name = name;
			Link = link;
			Offset = offset;
		}

		public string Name { get; }
		public MechanismLink Link { get; }
		public Matrix4 Offset { get; }
	}

	class MechanismJoint
	{
		public string Name;
		public MechanismLink ParentLink;
		public MechanismLink ChildLink;
		public Vector3 AxisStart;
		public Vector3 AxisEnd;
		public JointType Type;
		public bool Active = true;
		public double Lower = double.MinValue;
		public double Upper = double.MaxValue;
		public double ModelOffset;
		public double Value;
		public Matrix4 Calibration = Matrix4.Identity;

		public MechanismJoint Clone() => (MechanismJoint)MemberwiseClone();
	}

	/// <summary>Kinematic structure of a mechanism: which joint moves each link.</summary>
	public class ForwardKinematics
	{
		readonly Mechanism _mechanism;

		internal ForwardKinematics(Mechanism mechanism) { _mechanism = mechanism; }

		public bool GetParentJoint(int linkIndex, out int jointIndex)
		{
			jointIndex = -1;
			if (linkIndex < 0 || linkIndex >= _mechanism.GraphicComponents.Count)
				return false;
			return _mechanism.GetParentJoint(_mechanism.GraphicComponents[linkIndex], out jointIndex);
		}
	}

	public class MechanismDef
	{
		internal MechanismDef(Mechanism mechanism) { ForwardKinematics = new ForwardKinematics(mechanism); }

		public AttributeDictionary<string> Attributes { get; } = new AttributeDictionary<string>();
		public ForwardKinematics ForwardKinematics { get; }
	}

	public enum ConfigurationStatus
	{
		NotDefined, Defined
	}

	/// <summary>A robot configuration: the joint values and the quarter turn each joint is in.</summary>
	public class ConfigurationData
	{
		readonly double[] _jointValues;

		public ConfigurationData(double[] jointValues) { _jointValues = (double[])jointValues.Clone(); }

		public double[] GetJointValues() => (double[])_jointValues.Clone();

		internal int[] Quadrants => _jointValues.Select(v => (int)System.Math.Floor(v / (System.Math.PI / 2))).ToArray();

		public static IEqualityComparer<ConfigurationData> CompareCfg { get; } = new CfgComparer();

		public override string ToString() => "Cfg (" + string.Join(",", Quadrants) + ")";

		sealed class CfgComparer : IEqualityComparer<ConfigurationData>
		{
			public bool Equals(ConfigurationData a, ConfigurationData b) =>
				ReferenceEquals(a, b) || (a != null && b != null && a.Quadrants.SequenceEqual(b.Quadrants));

			public int GetHashCode(ConfigurationData c) => c.Quadrants.Aggregate(17, (h, q) => h * 31 + q);
		}
	}

	/// <summary>Orders configurations by their joint distance from a reference configuration.</summary>
	public class ConfigurationDistance : IComparer<ConfigurationData>
	{
		readonly double[] _reference;

		public ConfigurationDistance(ConfigurationData reference) { _reference = reference.GetJointValues(); }

		public int Compare(ConfigurationData a, ConfigurationData b) => Distance(a).CompareTo(Distance(b));

		double Distance(ConfigurationData c)
		{
			double[] v = c.GetJointValues();
			double sum = 0;
			for (int i = 0; i < v.Length && i < _reference.Length; i++)
				sum += (v[i] - _reference[i]) * (v[i] - _reference[i]);
			return sum;
		}
	}

	/// <summary>A kinematic component: links moved by joints, flanges to attach to, and named poses.</summary>
	public class Mechanism : GraphicComponent
	{
		internal readonly List<MechanismJoint> Joints = new List<MechanismJoint>();
		internal readonly List<Flange> Flanges = new List<Flange>();
		double[] _syncPosition = new double[0];
		readonly MechanismDef _definition;
		RsTask _task;

		public Mechanism()
		{
			GraphicComponents = new GraphicComponentCollection(this);
			AdditionalComponents = new GraphicComponentCollection(this);
			_definition = new MechanismDef(this);
		}

		public MechanismType MechanismType { get; set; }
		public string ModelName { get; set; }
		public KinematicsFlags KinematicsFlags { get; set; }
		public Matrix4 ModelBaseFrame { get; set; } = Matrix4.Identity;
		public bool MultiAxisRobot { get; set; }
		public string DisplayName => string.IsNullOrEmpty(Name) ? ModelName : Name;

		/// <summary>The links, in the order they were built.</summary>
		public GraphicComponentCollection GraphicComponents { get; }
		public GraphicComponentCollection AdditionalComponents { get; }

		/// <summary>The task that programs the mechanism.</summary>
		public RsTask Task
		{
			get => _task;
			set
			{
				if (_task == value)
					return;
				var old = _task;
				_task = value;
				if (old != null && old.Mechanism == this)
					old.Mechanism = null;
				if (value != null)
					value.Mechanism = this;
			}
		}

		public Station ContainingProject => GetInternalParentOfType<Station>();

		public int NumActiveJoints => ActiveJoints.Count;

		List<MechanismJoint> ActiveJoints => Joints.Where(j => j.Active).ToList();

		protected internal override IEnumerable<ProjectObject> Children => GraphicComponents.Concat(AdditionalComponents);

		protected internal override bool RemoveChild(ProjectObject child) =>
			child is GraphicComponent g && (GraphicComponents.Remove(g) || AdditionalComponents.Remove(g));

		public MechanismDef GetDefinition() => _definition;

		protected override GraphicComponent CreateCopy()
		{
			var copy = new Mechanism
			{
				MechanismType = MechanismType,
				ModelName = ModelName,
				KinematicsFlags = KinematicsFlags,
				ModelBaseFrame = ModelBaseFrame,
				MultiAxisRobot = MultiAxisRobot,
				_syncPosition = _syncPosition,
				_userPoses = new Dictionary<string, double[]>(_userPoses),
				_transitionTimes = new Dictionary<string[], double>(_transitionTimes),
			};
			var links = new Dictionary<GraphicComponent, MechanismLink>();
			foreach (var c in GraphicComponents)
			{
				var c2 = c.CopyInstance();
				copy.GraphicComponents.Add(c2);
				if (c is MechanismLink l)
					links[l] = (MechanismLink)c2;
			}
			foreach (var c in AdditionalComponents)
				copy.AdditionalComponents.Add(c.CopyInstance());
			foreach (var j in Joints)
			{
				var j2 = j.Clone();
				j2.ParentLink = j.ParentLink == null ? null : links[j.ParentLink];
				j2.ChildLink = j.ChildLink == null ? null : links[j.ChildLink];
				copy.Joints.Add(j2);
			}
			foreach (var f in Flanges)
				copy.Flanges.Add(new Flange(f.Name, f.Link == null ? null : links[f.Link], f.Offset));
			foreach (var a in _definition.Attributes)
				copy._definition.Attributes.Add(a.Key, a.Value);
			return copy;
		}

		/// <summary>The numbers of the active joints, 1-based (EditMechanismModel.cs:248, EditMechUnitMapping show joint j + 1
		/// of a unit's 0-based joint index j).</summary>
		public int[] GetActiveJoints() => Enumerable.Range(0, Joints.Count).Where(i => Joints[i].Active).Select(i => i + 1).ToArray();

		public JointType[] GetJointTypes() => ActiveJoints.Select(j => j.Type).ToArray();

		public double[] GetJointValues() => ActiveJoints.Select(j => j.Value).ToArray();

		/// <summary>Sets the active joints' values; with checkInsideLimits a value outside its joint's limits is refused.</summary>
		public void SetJointValues(double[] values, bool checkInsideLimits)
		{
			var active = ActiveJoints;
			if (values == null || values.Length != active.Count)
				throw new ArgumentException("One value per active joint is needed.", nameof(values));
			if (checkInsideLimits)
				for (int i = 0; i < values.Length; i++)
					if (values[i] < active[i].Lower || values[i] > active[i].Upper)
						throw new ArgumentOutOfRangeException(nameof(values), active[i].Name + " is outside its limits.");
			for (int i = 0; i < values.Length; i++)
				active[i].Value = values[i];
		}

		public Task SetJointValuesAsync(double[] values, bool checkInsideLimits)
		{
			SetJointValues(values, checkInsideLimits);
			return System.Threading.Tasks.Task.CompletedTask;
		}

		/// <summary>The home position: every active joint at its model offset.</summary>
		public double[] GetHomePosition() => ActiveJoints.Select(j => j.ModelOffset).ToArray();

		public double[] GetSyncPosition() => (double[])_syncPosition.Clone();

		internal void SetSyncPosition(double[] values) => _syncPosition = (double[])values.Clone();

		Dictionary<string, double[]> _userPoses = new Dictionary<string, double[]>();
		Dictionary<string[], double> _transitionTimes = new Dictionary<string[], double>();

		public Dictionary<string, double[]> GetUserDefinedJointPositions() => new Dictionary<string, double[]>(_userPoses);

		public void SetUserDefinedJointPositions(IDictionary<string, double[]> poses) => _userPoses = new Dictionary<string, double[]>(poses);

		/// <summary>Times to move between poses, keyed by {from, to}.</summary>
		public Dictionary<string[], double> GetTransitionTimes() => new Dictionary<string[], double>(_transitionTimes);

		public void SetTransitionTimes(IDictionary<string[], double> times) => _transitionTimes = new Dictionary<string[], double>(times);

		/// <summary>Moves to "HomePosition", "SyncPosition" or a user-defined pose.</summary>
		public void MoveToPose(string poseName)
		{
			double[] values;
			if (poseName == "HomePosition")
				values = GetHomePosition();
			else if (poseName == "SyncPosition")
				values = GetSyncPosition();
			else if (!_userPoses.TryGetValue(poseName, out values))
				throw new ArgumentException("No pose named " + poseName, nameof(poseName));
			SetJointValues(values, false);
		}

		public ConfigurationData GetConfiguration() => new ConfigurationData(GetJointValues());

		/// <summary>
		/// The configurations that reach the current tool pose: the current one and, for a six-joint arm, its wrist flips
		/// (joint 4 ± π, joint 5 negated, joint 6 ± π); outside the joint limits only with includeOutsideLimits.
		/// </summary>
		public Task<IEnumerable<ConfigurationData>> GetAllConfigurationsAsync(bool includeOutsideLimits)
		{
			var configurations = new List<ConfigurationData> { GetConfiguration() };
			var active = ActiveJoints;
			if (active.Count == 6)
			{
				double[] v = GetJointValues();
				foreach (double turn4 in new[] { System.Math.PI, -System.Math.PI })
					foreach (double turn6 in new[] { System.Math.PI, -System.Math.PI })
					{
						var flip = (double[])v.Clone();
						flip[3] += turn4;
						flip[4] = -flip[4];
						flip[5] += turn6;
						if (includeOutsideLimits || Enumerable.Range(0, 6).All(i => flip[i] >= active[i].Lower && flip[i] <= active[i].Upper))
							configurations.Add(new ConfigurationData(flip));
					}
			}
			return System.Threading.Tasks.Task.FromResult<IEnumerable<ConfigurationData>>(configurations);
		}

		public Flange[] GetFlanges() => Flanges.ToArray();

		public Flange GetFlange(int index) => Flanges[index];

		/// <summary>The limits of the active joints, upper first (as the plug-in's callers read them: StationVCManager.cs:1065, StationVcMapper.cs:1566-1599).</summary>
		public void GetStaticJointLimits(out double[] upperLimits, out double[] lowerLimits)
		{
			lowerLimits = ActiveJoints.Select(j => j.Lower).ToArray();
			upperLimits = ActiveJoints.Select(j => j.Upper).ToArray();
		}

		/// <summary>Sets the limits of an active joint, upper first; true if they changed.</summary>
		public bool SetJointLimits(int joint, double upperLimit, double lowerLimit)
		{
			var j = ActiveJoints[joint];
			if (j.Lower == lowerLimit && j.Upper == upperLimit)
				return false;
			j.Lower = lowerLimit;
			j.Upper = upperLimit;
			return true;
		}

		public void SetJointModelOffset(int joint, double offset) => ActiveJoints[joint].ModelOffset = offset;

		public Matrix4 GetCalibrationPosition(int joint) => Joints[joint].Calibration;

		public void SetCalibrationPosition(int joint, Matrix4 position) => Joints[joint].Calibration = position;

		/// <summary>The calibration position expressed in the mechanism's frame (through the joint's link).</summary>
		public Matrix4 GetCalibrationPositionInMechanismCoords(int joint)
		{
			var link = Joints[joint].ChildLink;
			return (link?.Transform.Matrix ?? Matrix4.Identity) * Joints[joint].Calibration;
		}

		/// <summary>The joint that moves the link.</summary>
		public bool GetParentJoint(GraphicComponent link, out int joint)
		{
			joint = Joints.FindIndex(j => j.ChildLink == link);
			return joint >= 0;
		}

		/// <summary>The mechanisms of its group: itself and the station's other mechanisms loaded from the same library (one
		/// model made of several mechanisms). TaskFrameServices.GetRobotsToMove finds a lone robot's own task through it.</summary>
		public IEnumerable<ProjectObject> GetGroupPeers() => GetGroupPeers(false);

		public IEnumerable<ProjectObject> GetGroupPeers(bool withoutQueryingStation)
		{
			var station = ContainingProject;
			if (station == null || Library?.FileInfo == null)
				return new ProjectObject[] { this };
			return station.GraphicComponents.OfType<Mechanism>()
				.Where(m => m == this || m.Library?.FileInfo != null &&
					string.Equals(m.Library.FileInfo.FullName, Library.FileInfo.FullName, StringComparison.OrdinalIgnoreCase))
				.ToList();
		}

		public bool IsScaraType() => (KinematicsFlags & KinematicsFlags.Scara) != 0;
		public bool IsPickerType() => (KinematicsFlags & KinematicsFlags.Picker) != 0;
		public bool IsPalletizerType() => (KinematicsFlags & KinematicsFlags.Palletizer) != 0;

		/// <summary>Attaches the component to the first flange; with mount, the component is moved onto the flange (plus offset).</summary>
		public void AttachToFlange(GraphicComponent child, bool mount, Matrix4 offset)
		{
			var station = ContainingProject ?? throw new InvalidOperationException("The mechanism is in no station.");
			ProjectObject parent = this;
			Matrix4 frame = Transform.GlobalMatrix;
			if (Flanges.Count > 0)
			{
				parent = Flanges[0].Link;
				frame = Flanges[0].Link.Transform.GlobalMatrix * Flanges[0].Offset;
			}
			if (mount)
				child.Transform.GlobalMatrix = frame * offset;
			station.Attachments.Add(new Attachment { AttachmentParent = parent, AttachmentChild = child, Offset = offset });
		}

		/// <summary>What is attached to the mechanism or its links; recursive adds what is attached to those.</summary>
		public ProjectObject[] GetAttachedChildren(bool recursive)
		{
			var station = ContainingProject;
			var result = new List<ProjectObject>();
			if (station == null)
				return result.ToArray();
			var pending = new Queue<ProjectObject>();
			pending.Enqueue(this);
			while (pending.Count > 0)
			{
				var current = pending.Dequeue();
				foreach (var a in station.Attachments.Where(a => a.AttachmentParent == current || a.AttachmentParent?.Parent == current))
				{
					if (result.Contains(a.AttachmentChild))
						continue;
					result.Add(a.AttachmentChild);
					if (recursive)
						pending.Enqueue(a.AttachmentChild);
				}
			}
			return result.ToArray();
		}

		/// <summary>What the mechanism is attached to (a mechanism or one of its links), or null.</summary>
		public ProjectObject GetAttachmentParent() =>
			ContainingProject?.Attachments.FirstOrDefault(a => a.AttachmentChild == this)?.AttachmentParent;
	}

	/// <summary>Builds a mechanism from parts, joints and flanges.</summary>
	public class MechanismBuilder
	{
		readonly MechanismType _type;
		readonly List<KeyValuePair<string, Part>> _links = new List<KeyValuePair<string, Part>>();
		readonly List<MechanismJoint> _joints = new List<MechanismJoint>();
		readonly List<(string Name, string Link, Matrix4 Offset)> _flanges = new List<(string, string, Matrix4)>();
		readonly Dictionary<string, string[]> _jointLinks = new Dictionary<string, string[]>();
		double[] _sync;
		Matrix4[] _calibration;
		int[] _mask;

		public MechanismBuilder(MechanismType mechanismType) { _type = mechanismType; }

		public KinematicsFlags KinematicsFlags { get; set; }
		public string ModelName { get; set; }
		public string BaseLink { get; set; }
		public Matrix4 BaseFrame { get; set; } = Matrix4.Identity;

		public void AddLink(string name, Part part) => _links.Add(new KeyValuePair<string, Part>(name, part));

		public void AddJoint(string name, string parentLink, string childLink, Vector3 axisStart, Vector3 axisEnd, JointType jointType)
		{
			_joints.Add(new MechanismJoint { Name = name, AxisStart = axisStart, AxisEnd = axisEnd, Type = jointType });
			_jointLinks[name] = new[] { parentLink, childLink };
		}

		public void SetJointLimit(string joint, double lowerLimit, double upperLimit)
		{
			var j = _joints.First(x => x.Name == joint);
			j.Lower = lowerLimit;
			j.Upper = upperLimit;
		}

		public void AddFlange(string name, string link, Matrix4 offset, bool hidden) => _flanges.Add((name, link, offset));

		public void SetSyncJointPosition(double[] values) => _sync = values;

		public void SetCalibrationPosition(Matrix4[] positions) => _calibration = positions;

		/// <summary>One entry per joint; 0 makes the joint passive.</summary>
		public void SetJointMask(int[] mask) => _mask = mask;

		public Mechanism CompileMechanism()
		{
			if (string.IsNullOrEmpty(BaseLink) || !_links.Any(l => l.Key == BaseLink))
				throw new InvalidOperationException("The base link is not one of the links.");
			var mech = new Mechanism
			{
				Name = ModelName,
				ModelName = ModelName,
				MechanismType = _type,
				KinematicsFlags = KinematicsFlags,
				ModelBaseFrame = BaseFrame,
			};
			var links = new Dictionary<string, MechanismLink>();
			foreach (var l in _links)
			{
				var link = new MechanismLink { Name = l.Key };
				mech.GraphicComponents.Add(link);
				if (l.Value != null)
					link.GraphicComponents.Add(l.Value);
				links[l.Key] = link;
			}
			for (int i = 0; i < _joints.Count; i++)
			{
				var j = _joints[i];
				string[] ends = _jointLinks[j.Name];
				if (!links.TryGetValue(ends[0], out j.ParentLink) || !links.TryGetValue(ends[1], out j.ChildLink))
					throw new InvalidOperationException("Joint " + j.Name + " names a link that does not exist.");
				if (_mask != null && i < _mask.Length)
					j.Active = _mask[i] != 0;
				if (_calibration != null && i < _calibration.Length)
					j.Calibration = _calibration[i];
				mech.Joints.Add(j);
			}
			foreach (var f in _flanges)
				mech.Flanges.Add(new Flange(f.Name, links[f.Link], f.Offset));
			if (_sync != null)
				mech.SetSyncPosition(_sync);
			return mech;
		}
	}

	public static class MechanismHelper
	{
		public static void SetCalibrationPosition(Mechanism mechanism, int joint, Matrix4 position) =>
			mechanism.SetCalibrationPosition(joint, position);
	}

	/// <summary>One object attached to another (the child follows the parent).</summary>
	public class Attachment : ProjectObject
	{
		public ProjectObject AttachmentParent { get; set; }
		public ProjectObject AttachmentChild { get; set; }
		public Matrix4 Offset { get; set; } = Matrix4.Identity;
	}

	public static class AttachmentModeler
	{
		/// <summary>Attaches child to parent in the station, keeping the offset in both directions.</summary>
		public static void CreateBidirectionalAttachment(Station station, ProjectObject parent, ProjectObject child, Matrix4 offset)
		{
			station.Attachments.Add(new Attachment { AttachmentParent = parent, AttachmentChild = child, Offset = offset });
		}
	}

	public enum GfxChange
	{
		Changed, Updated
	}

	/// <summary>Notifies the graphics of changed objects; this stand-in draws nothing, it counts the notices.</summary>
	public static class GfxEvents
	{
		public static int NotificationCount { get; private set; }

		public static void NotifyChange(object changedObject, GfxChange change) => NotifyChange(changedObject, change, null);

		public static void NotifyChange(object changedObject, GfxChange change, object argument) => NotificationCount++;
	}

	public enum FreehandMode
	{
		None, Move, Rotate, MoveFrame
	}

	/// <summary>The 3D view's object picker and freehand dragging.</summary>
	public class GraphicPicker
	{
		public FreehandMode FreehandMode { get; set; }

		public static event EventHandler<global::RobotStudio.Services.Systems.AfterFreehandEventArgs> AfterFreehand;

		/// <summary>What the view does when a freehand drag ends.</summary>
		public void EndFreehand(global::RobotStudio.Services.Systems.AfterFreehandEventArgs e) => AfterFreehand?.Invoke(this, e);
	}

	public enum SimulationState
	{
		Stopped, Running, Paused
	}

	public class SystemId
	{
		public SystemId(string id) { Id = id; }

		public string Id { get; }

		public override bool Equals(object obj) => obj is SystemId other && string.Equals(Id, other.Id, StringComparison.OrdinalIgnoreCase);
		public override int GetHashCode() => (Id ?? string.Empty).ToUpperInvariant().GetHashCode();
		public override string ToString() => Id;

		public static explicit operator string(SystemId id) => id?.Id;
	}

	/// <summary>A station: components, controllers, station tasks, signals and attachments.</summary>
	public class Station : Project, IHasIOSignals
	{
		public Station()
		{
			GraphicComponents = new GraphicComponentCollection(this);
			Irc5Controllers = new Irc5ControllerCollection(this);
			Tasks = new ProjectObjectCollection<RsTask>(this);
			Attachments = new ProjectObjectCollection<Attachment>(this);
			IOSignals = new IOSignalCollection(this);
			IOSignals.SignalValueChanged += s => IOSignalValueChanged?.Invoke(this, new global::RobotStudio.Services.RobApi.IOSignalChangedEventArgs { Signal = s });
			IOSignals.Changed += (s, e) => IsDirty = true;
			GraphicComponents.Added += (s, o) => IsDirty = true;
			GraphicComponents.Removed += OnRemoved;
			Irc5Controllers.Added += (s, o) => IsDirty = true;
			Irc5Controllers.Removed += OnRemoved;
			Tasks.Added += (s, o) => IsDirty = true;
			Tasks.Removed += OnRemoved;
			Attachments.Added += (s, o) => IsDirty = true;
			Attachments.Removed += OnRemoved;
		}

		void OnRemoved(object sender, ProjectObject removed)
		{
			IsDirty = true;
			ProjectObjectRemoved?.Invoke(this, new ProjectObjectRemovedEventArgs(removed));
		}

		public static Station ActiveStation => ActiveProject as Station;

		public GraphicComponentCollection GraphicComponents { get; }
		public Irc5ControllerCollection Irc5Controllers { get; }
		/// <summary>Tasks that belong to the station rather than to a controller.</summary>
		public ProjectObjectCollection<RsTask> Tasks { get; }
		public ProjectObjectCollection<Attachment> Attachments { get; }
		public IOSignalCollection IOSignals { get; }

		public RsTask ActiveTask { get; set; }
		public RsTask DefaultTask => Tasks.FirstOrDefault();
		public bool IsDirty { get; set; }
		public ProjectFormat Format { get; set; }

		public event EventHandler<ProjectObjectRemovedEventArgs> ProjectObjectRemoved;
		public event IOSignalChangedEventHandler IOSignalChanged;
		public event IOSignalChangedEventHandler IOSignalValueChanged;

		protected internal override IEnumerable<ProjectObject> Children =>
			GraphicComponents.Cast<ProjectObject>().Concat(Irc5Controllers).Concat(Tasks).Concat(Attachments);

		protected internal override bool RemoveChild(ProjectObject child)
		{
			switch (child)
			{
				case GraphicComponent g: return GraphicComponents.Remove(g);
				case RsIrc5Controller c: return Irc5Controllers.Remove(c);
				case RsTask t: return Tasks.Remove(t);
				case Attachment a: return Attachments.Remove(a);
				default: return false;
			}
		}

		public ProjectObject GetObjectFromUniqueId(string uniqueId) =>
			Descendants().FirstOrDefault(o => string.Equals(o.UniqueId, uniqueId, StringComparison.OrdinalIgnoreCase));

		/// <summary>Redraws the 3D view; this stand-in draws nothing.</summary>
		public static void UpdateGraphics() { }

		public static void UpdateGraphics(bool force) { }

		internal void OnIOSignalChanged(IOSignal signal) =>
			IOSignalChanged?.Invoke(this, new global::RobotStudio.Services.RobApi.IOSignalChangedEventArgs { Signal = signal });
	}

	public enum IOSignalType
	{
		DigitalInput, DigitalOutput, AnalogInput, AnalogOutput, DigitalGroupInput, DigitalGroupOutput, GroupInput, GroupOutput
	}

	public delegate void IOSignalChangedEventHandler(object sender, global::RobotStudio.Services.RobApi.IOSignalChangedEventArgs e);

	/// <summary>A virtual I/O signal of a station or component.</summary>
	public class IOSignal
	{
		double _value;

		public IOSignal(string name, IOSignalType signalType)
		{
			Name = name;
			SignalType = signalType;
			// Analog signals start without a range (MinValue = MaxValue = 0).
			if (signalType == IOSignalType.DigitalInput || signalType == IOSignalType.DigitalOutput)
				MaxValue = 1;
			else if (signalType != IOSignalType.AnalogInput && signalType != IOSignalType.AnalogOutput)
				MaxValue = uint.MaxValue;
		}

		public string Name { get; set; }
		public IOSignalType SignalType { get; }
		public string Description { get; set; }
		public bool AutoReset { get; set; }
		public bool ReadOnly { get; set; }
		public bool UIVisible { get; set; } = true;
		public double MinValue { get; set; }
		public double MaxValue { get; set; }
		public IHasIOSignals Parent => Collection?.Owner;
		internal IOSignalCollection Collection { get; set; }

		public double Value
		{
			get => _value;
			set
			{
				if (_value == value)
					return;
				_value = value;
				Collection?.OnValueChanged(this);
			}
		}

		/// <summary>The type of the value: float for analog, int for digital, uint for group signals.</summary>
		public Type GetValueType()
		{
			switch (SignalType)
			{
				case IOSignalType.AnalogInput:
				case IOSignalType.AnalogOutput:
					return typeof(float);
				case IOSignalType.DigitalInput:
				case IOSignalType.DigitalOutput:
					return typeof(int);
				default:
					return typeof(uint);
			}
		}

		/// <summary>Sets the value unless the signal is read-only, the value is no number, or it is outside [MinValue, MaxValue] (when MinValue &lt; MaxValue).</summary>
		public (bool Success, string Error) TrySetValue(object value)
		{
			if (ReadOnly)
				return (false, Name + " is read-only.");
			double v;
			try
			{
				v = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
			{
				return (false, e.Message);
			}
			if (MinValue < MaxValue && (v < MinValue || v > MaxValue))
				return (false, string.Format("{0} is outside [{1}, {2}].", v, MinValue, MaxValue));
			Value = v;
			return (true, null);
		}

		public override string ToString() => Name;
	}

	/// <summary>The signals of a station or component, by name.</summary>
	public class IOSignalCollection : IEnumerable<IOSignal>
	{
		readonly List<IOSignal> _signals = new List<IOSignal>();

		public IOSignalCollection(IHasIOSignals owner) { Owner = owner; }

		public IHasIOSignals Owner { get; }
		public int Count => _signals.Count;
		public IOSignal this[int index] => _signals[index];
		public IOSignal this[string name] => _signals.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

		public event ABB.Robotics.RobotStudio.Documents.CollectionChangedEventHandler Changed;
		internal event Action<IOSignal> SignalValueChanged;

		public bool Contains(string name) => this[name] != null;

		public void Add(IOSignal signal)
		{
			if (Contains(signal.Name))
				throw new ArgumentException("A signal named " + signal.Name + " exists.", nameof(signal));
			signal.Collection = this;
			_signals.Add(signal);
			Changed?.Invoke(this, new ABB.Robotics.RobotStudio.UI.CollectionChangedEventArgs());
		}

		public bool Remove(string name) => Remove(this[name]);

		public bool Remove(IOSignal signal)
		{
			if (signal == null || !_signals.Remove(signal))
				return false;
			signal.Collection = null;
			Changed?.Invoke(this, new ABB.Robotics.RobotStudio.UI.CollectionChangedEventArgs());
			return true;
		}

		internal void OnValueChanged(IOSignal signal) => SignalValueChanged?.Invoke(signal);

		public IEnumerator<IOSignal> GetEnumerator() => _signals.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>Conveyor connections of the station's conveyors.</summary>
	public static class ConveyorHelper
	{
		public static Forms.ConveyorConnection GetConnection(RsIrc5Controller controller, string mechanicalUnitName) =>
			controller?.ContainingProject?.GraphicComponents.OfType<Conveyor>()
				.SelectMany(c => c.Layout.ConveyorConnections)
				.FirstOrDefault(c => c.Irc5Controller == controller && string.Equals(c.MechanicalUnitName, mechanicalUnitName, StringComparison.OrdinalIgnoreCase));
	}

	/// <summary>Keeps a conveyor connection and its controller unit's base frame (relative to the unit's task frame) in step.</summary>
	public static class ConveyorConfiguration
	{
		static RsMechanicalUnit Unit(Forms.ConveyorConnection c) => c.Irc5Controller?.MechanicalUnits[c.MechanicalUnitName];

		static Matrix4 TaskFrame(RsMechanicalUnit unit) => unit.GetTask()?.Frame ?? Matrix4.Identity;

		public static bool IsBaseFrameUpdated(Forms.ConveyorConnection connection)
		{
			var unit = Unit(connection);
			return unit != null && unit.BaseFrame.Matrix.AlmostEquals(TaskFrame(unit).Inverse() * connection.Transform.GlobalMatrix);
		}

		public static Task UpdateBaseFrameFromConnection(Forms.ConveyorConnection connection)
		{
			var unit = Unit(connection) ?? throw new InvalidOperationException("The connection's mechanical unit does not exist.");
			return unit.SetBaseFrameAsync(TaskFrame(unit).Inverse() * connection.Transform.GlobalMatrix, false);
		}

		public static bool TryUpdateBaseFrameFromController(Forms.ConveyorConnection connection)
		{
			var unit = Unit(connection);
			if (unit == null)
				return false;
			connection.Transform.GlobalMatrix = TaskFrame(unit) * unit.BaseFrame.Matrix;
			return true;
		}

		/// <summary>The connection's setup is the controller unit it names; it is up to date when that unit exists.</summary>
		public static bool IsSetupUpdated(Forms.ConveyorConnection connection) => Unit(connection) != null;

		/// <summary>Takes the setup from the controller; the stand-in's connection holds no setup beyond the unit name, so nothing changes.</summary>
		public static void UpdateConnectionFromController(Forms.ConveyorConnection connection) { }

		public static bool IsTaskFrameAlignedConnection(Forms.ConveyorConnection connection)
		{
			var unit = Unit(connection);
			var task = unit?.GetTask();
			return task != null && task.Frame.AlmostEquals(connection.Transform.GlobalMatrix);
		}
	}
}

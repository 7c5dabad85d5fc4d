// Stand-in for the host program's API: attaching and detaching station objects (the active station's Attachments).
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.AttachmentManager
{
	public static class AttachHandler
	{
		private static IEnumerable<Attachment> Attachments =>
			(Station.ActiveStation?.Attachments as IEnumerable<Attachment>) ?? Enumerable.Empty<Attachment>();

		/// <summary>Every child must be a station object other than the parent, not already attached to it, and not carry the parent (no cycle).</summary>
		public static bool CanAttach(object[] children, object parent)
		{
			if (!(parent is GraphicComponent) || Station.ActiveStation == null || children == null || children.Length == 0)
				return false;
			return children.All(c => CanAttach(c, parent));
		}

		public static bool CanAttach(object child, object parent)
		{
			if (!(child is ProjectObject) || !(parent is GraphicComponent) || child == parent)
				return false;
			if (Attachments.Any(a => a.AttachmentChild == child && a.AttachmentParent == parent))
				return false;
			for (object p = parent; p != null; p = Attachments.FirstOrDefault(a => a.AttachmentChild == p)?.AttachmentParent)
				if (p == child)
					return false;
			return true;
		}

		/// <summary>Attaches each child to parent (replacing an earlier attachment of the child); with mount the child is placed on the parent (no offset).</summary>
		public static void DoAttach(object[] children, object parent, bool mount = false)
		{
			var station = Station.ActiveStation;
			if (station == null)
				return;
			foreach (var child in children.Where(c => CanAttach(c, parent)).Cast<ProjectObject>())
			{
				DetachHandler.DoDetach(child);
				var attachment = new Attachment { AttachmentChild = child, AttachmentParent = (GraphicComponent)parent };
				if (mount)
					attachment.Offset = Matrix4.Identity;
				station.Attachments.Add(attachment);
			}
		}

		public static bool IsAttached(object child) => Attachments.Any(a => a.AttachmentChild == child);

		/// <summary>Objects whose motion follows their holder without coordination, per holder, as last set up.</summary>
		public static Dictionary<Mechanism, Mechanism> NonCoordinatedMotion { get; } = new Dictionary<Mechanism, Mechanism>();

		/// <summary>Sets the child up again to follow its holder without coordinated motion.</summary>
		public static void ResetupNonCoordinatedMotion(Mechanism child, Mechanism parent)
		{
			if (child != null)
				NonCoordinatedMotion[child] = parent;
		}
	}

	public static class DetachHandler
	{
		/// <summary>Removes the attachment that holds child; restorePosition puts it back where it was before attaching (positions are not kept here).</summary>
		public static void DoDetach(object child, bool restorePosition = false)
		{
			var station = Station.ActiveStation;
			if (station == null)
				return;
			foreach (var a in station.Attachments.Where(a => a.AttachmentChild == child).ToList())
				station.Attachments.Remove(a);
		}

		public static void DoDetach(object[] children)
		{
			foreach (var child in children)
				DoDetach(child);
		}

		/// <summary>Detaches what is attached directly to parent or to one of its links.</summary>
		public static void DetachFirstLevelChildren(GraphicComponent parent)
		{
			var station = Station.ActiveStation;
			if (station == null)
				return;
			foreach (var a in station.Attachments.Where(a => a.AttachmentParent == parent || a.AttachmentParent?.Parent == parent).ToList())
				station.Attachments.Remove(a);
		}
	}

	/// <summary>A free coordinate frame; its Transform holds the pose.</summary>
	public class Frame
	{
		public Transform Transform { get; } = new Transform(null);
	}
}

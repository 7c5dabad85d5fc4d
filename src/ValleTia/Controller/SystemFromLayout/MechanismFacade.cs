using System;

using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.Controller.SystemFromLayout
{
	/// <summary>
	/// Wraps a <see cref="Mechanism"/> so that it can be replaced when building a system from a layout.
	/// </summary>
	public class MechanismFacade
	{
		/// <summary>
		/// Gets the mechanism.
		/// </summary>
		public Mechanism Mechanism { get; private set; }

		/// <summary>
		/// Leaves Mechanism null; the base members then throw unless a subclass overrides them.
		/// </summary>
		public MechanismFacade() {}

		public MechanismFacade(Mechanism mechanism)
		{
			this.Mechanism = mechanism;
		}

		/// <summary>
		/// Gets the mechanism type.
		/// </summary>
		public virtual MechanismType MechanismType
		{
			get { return Mechanism.MechanismType; }
		}

		public virtual string ModelName
		{
			get { return Mechanism.ModelName; }
		}

		public virtual string Name
		{
			get { return Mechanism.Name; }
		}

		/// <summary>
		/// Retrieves the indices of the active joints of the wrapped mechanism.
		/// </summary>
		/// <returns>The 0-based row-indices of the active joints</returns>
		public virtual int[] GetActiveJoints()
		{
			return Mechanism.GetActiveJoints();
		}

		#region Object overloads
		
		public override string ToString()
		{
			return Mechanism.ToString();
		}

		/// <summary>
		/// Two facades are equal when they wrap equal mechanisms, and the hash code follows the
		/// mechanism to stay consistent with this.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is MechanismFacade)
			{
				MechanismFacade other = (MechanismFacade)obj;
				return Mechanism.Equals(other.Mechanism);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return Mechanism.GetHashCode();
		}

		#endregion Object overloads
	}
}

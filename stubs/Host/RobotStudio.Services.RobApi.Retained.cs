// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.Services.RobApi.Retained
{
	public partial class RapidLanguageUtils
	{
		public static void GetMaxRapidIdentifierLength(object p0) { }
	}

	public partial class RobIOSignalValue
	{
		public RobIOSignalValue() { }
		public int AnalogValue { get; set; }
		public int DigitalValue { get; set; }
		public bool IsDigital { get; set; }
	}

	public partial class RobRetainedCfgInstance
	{
		public string this[object key] { get => default; set { } }
	}

	public partial class RobRetainedIOConfiguration
	{
		public global::RobotStudio.Services.RobApi.Retained.RobRetainedIOConfiguration_GetAnalogDigitalSignals GetAnalogDigitalSignals() { return default; }
		public dynamic GetGroupSignals() { return default; }
		public global::RobotStudio.Services.RobApi.Retained.RobRetainedIOSignal GetSignal(object p0) { return default; }
		public dynamic Signals { get; set; }
		public dynamic Units { get; set; }
	}

	public partial class RobRetainedIOSignal
	{
		public string Access { get; set; }
		public dynamic Inverted { get; set; }
		public float Max { get; set; }
		public float Min { get; set; }
		public dynamic Name { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.Forms.RobIOSignalType Type { get; set; }
		public string Unit { get; set; }
		public dynamic UnitMap { get; set; }
	}

	public partial class RobRetainedIOUnit
	{
		public dynamic Bus { get; set; }
		public dynamic Name { get; set; }
	}

	public partial class RobRetainedIOConfiguration_GetAnalogDigitalSignals : global::System.Collections.Generic.List<global::RobotStudio.Services.RobApi.Retained.RobRetainedIOSignal>
	{
	}

	public partial class RobRetainedIOConfiguration_GetGroupSignals : global::System.Collections.Generic.List<dynamic>
	{
	}

	public partial class RobRetainedIOConfiguration_GetGroupSignals_Item
	{
		public dynamic Name { get; set; }
		public string Unit { get; set; }
	}

	public partial class RobRetainedIOConfiguration_Signals_Item
	{
		public dynamic Name { get; set; }
		public global::ABB.Robotics.RobotStudio.Stations.Forms.RobIOSignalType Type { get; set; }
		public string Unit { get; set; }
		public dynamic UnitMap { get; set; }
	}

	public partial class RobRetainedIOConfiguration_Units : global::System.Collections.Generic.List<dynamic>
	{
	}

	public partial class RobRetainedIOConfiguration_Units_Item
	{
		public string Name { get; set; }
	}

	public partial class RobRetainedIOSignal_UnitMap
	{
		public bool Contains() => default;
		public int Count { get; set; }
		public int this[object key] { get => default; set { } }
	}

}

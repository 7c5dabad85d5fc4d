// Stand-in for the host program's API (draft)
using System;

namespace RobotStudio.Services.Systems.TemplateSystems
{
	public partial class ButtonLayoutKind
	{
	}

	public partial class TemplateStoreRpk
	{
	}

	public partial class TemplateSystemsGandalf
	{
	}

}

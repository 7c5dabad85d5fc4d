// This is a generated file. Do not edit!
using Sp.Agent;
using Sp.Agent.Configuration;
using RobotStudio.Services;
namespace Sp.Agent
{
	internal static partial class SpAgentRobotstudio_7XExtensions
	{
        public static IProductContext CreateRobotstudio_7XProductContext(this IAgentContext that) => that.ProductContextFor("RobotStudio", "7.x");
	}
}

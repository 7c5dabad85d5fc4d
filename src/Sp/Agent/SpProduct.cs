/*
 * Constant vendor, product name and version strings for this agent product.
 */
namespace Sp.Agent
{
    internal static class SpProduct
    {
        public const string Vendor = "Example Robotics";
        public const string Name = "RobotStudio";
        public const string Version = "7.x";
    }
}

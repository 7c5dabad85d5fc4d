/*
 * Builds the agent and product contexts on first use. Configuration creates the agent context from
 * the short code and this assembly, or from no assembly when it loads from the global assembly
 * cache. The product context is then derived from that agent context through the generated
 * extension method. Both are stored in Lazy instances, so each factory runs at most once.
 */
using Sp.Agent.Configuration;
using System;
using RobotStudio.Services;
namespace Sp.Agent
{
    internal static class SpAgent
    {
        internal static class Configuration
        {
            private static IAgentContext GenerateAgentContext()
            {
                var thisAssembly = typeof(SpAgent).Assembly;
                // A null assembly argument is passed only when this assembly was loaded from the
                // global assembly cache.
                return Sp.Agent.Configuration.AgentContext.For(Permutation6E3db.Identifiers.ShortCode, thisAssembly.GlobalAssemblyCache ? null : thisAssembly);
            }

            public static IAgentContext AgentContext => _lazyAgentContext.Value;
            private static readonly Lazy<IAgentContext> _lazyAgentContext = new Lazy<IAgentContext>(GenerateAgentContext);
        }

        private static IProductContext GenerateProductContext()
        {
            // Reading TheAgentContext here forces the Configuration lazy value, so the first
            // Product access also creates the agent context.
            return TheAgentContext.CreateRobotstudio_7XProductContext();
        }

        public static IProductContext Product => _lazyProductContext.Value;
        private static Lazy<IProductContext> _lazyProductContext = new Lazy<IProductContext>(GenerateProductContext);

        // Avoid removing the context variables - they are needed to
        // ensure that they are initialized by the singleton class static
        // constructor
        private static IAgentContext TheAgentContext => Configuration.AgentContext;
        private static IAgentContext AgentContext => Configuration.AgentContext;
    }
}

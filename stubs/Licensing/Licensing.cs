// Stand-in for the licensing runtime (agent and product contexts, protected-method execution).
// It holds no licences and always refuses: a protected method run through ExecuteMethod throws
// NotLicensedException, and nothing here can decode or run the protected body.
using System;
using System.Reflection;

namespace Sp.Agent
{
	/// <summary>Thrown when a protected method is run without a licence for its feature.</summary>
	public class NotLicensedException : Exception
	{
		public NotLicensedException(string methodId)
			: base("No licence is installed for this feature (protected method " + methodId + ").")
		{
			MethodId = methodId;
		}

		public string MethodId { get; }
	}
}

namespace Sp.Agent.Configuration
{
	public interface IAgentContext
	{
		string ShortCode { get; }

		IProductContext ProductContextFor(string productName, string productVersion);
	}

	public interface IProductContext
	{
		string ProductName { get; }

		string ProductVersion { get; }
	}

	public static class AgentContext
	{
		/// <summary>The context of the licensing configuration named by shortCode; assembly is null for a GAC-deployed caller.</summary>
		public static IAgentContext For(string shortCode, Assembly assembly) => new Context(shortCode);

		sealed class Context : IAgentContext
		{
			public Context(string shortCode) { ShortCode = shortCode; }

			public string ShortCode { get; }

			public IProductContext ProductContextFor(string productName, string productVersion) => new Product(productName, productVersion);
		}

		sealed class Product : IProductContext
		{
			public Product(string name, string version) { ProductName = name; ProductVersion = version; }

			public string ProductName { get; }

			public string ProductVersion { get; }
		}
	}
}

namespace Sp.Agent.Core.Execution
{
	public static class PermutedExecutionServices2
	{
		public static object ExecuteMethod(object instance, string methodId, string moduleId, object[] args, Type[] paramTypes, Type[] typeArgs)
			=> throw new NotLicensedException(methodId);
	}
}

namespace Slps.Engine.Execution.Internal
{
	public static class ExecutionServices
	{
		public static object ExecuteMethod(object instance, string methodId, string moduleId, object[] args, Type[] paramTypes, Type[] typeArgs)
			=> throw new Sp.Agent.NotLicensedException(methodId);
	}
}

using System;
using System.Linq;
using System.Reflection;
using ABB.Robotics.RobotStudio.Stations;
using Sp.Agent;
using ValleTia.Controller;
using ValleTia.GUISupport;
using Xunit;

namespace Controller.Tests
{
	/// <summary>P19, beyond StartTests: the agent and product contexts and the licence feature markers.</summary>
	public class J4LicensingTests
	{
		[Fact]
		public void Both_protected_registrations_are_refused_also_at_the_pro_level()
		{
			Host.Start();
			var level = AppConfiguration.FeatureLevel;
			try
			{
				AppConfiguration.FeatureLevel = FeatureLevel.Pro;
				var refusal = Assert.Throws<NotLicensedException>(() => ControllerCommandHandler.Register());
				Assert.Equal("b9f828fd87c34dceb7daa78ad127918b", refusal.MethodId);
				Assert.Throws<NotLicensedException>(() => ControllerCommandHandler.InitializeFull());
			}
			finally
			{
				AppConfiguration.FeatureLevel = level;
			}
		}

		[Fact]
		public void Product_context_is_made_through_the_agent_of_the_short_code_for_the_named_product()
		{
			var product = SpAgent.Product;
			Assert.Same(product, SpAgent.Product);
			Assert.Equal(SpProduct.Name, product.ProductName);
			Assert.Equal(SpProduct.Version, product.ProductVersion);
			Assert.Equal(Sp.Agent.Permutation6E3db.Identifiers.ShortCode, SpAgent.Configuration.AgentContext.ShortCode);
		}

		[Fact]
		public void Every_feature_marker_carries_its_own_distinct_name_and_marks_only_methods_and_constructors()
		{
			var markers = typeof(Robotstudio_7X.Features).GetNestedTypes()
				.Where(t => typeof(Robotstudio_7X.Features.LicensedFeatureAttribute).IsAssignableFrom(t) && !t.IsAbstract).ToList();
			Assert.Equal(40, markers.Count);
			foreach (var marker in markers)
			{
				string name = (string)marker.GetField("Name").GetValue(null);
				Assert.Equal(name, ((Robotstudio_7X.Features.LicensedFeatureAttribute)Activator.CreateInstance(marker)).FeatureName);
				var usage = marker.GetCustomAttribute<AttributeUsageAttribute>();
				Assert.Equal(AttributeTargets.Method | AttributeTargets.Constructor, usage.ValidOn);
				Assert.False(usage.AllowMultiple);
			}
			Assert.Equal(markers.Count, markers.Select(m => m.GetField("Name").GetValue(null)).Distinct().Count());
			Assert.Equal(string.Empty, new Robotstudio_7X.LicenseAttribute().FeatureName);
		}
	}
}

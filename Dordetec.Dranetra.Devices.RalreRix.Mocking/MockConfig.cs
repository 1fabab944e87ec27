using System;
using System.Configuration;

namespace Dordetec.Dranetra.Devices.RalreRix.Mocking
{
	/// <summary>
	/// Configuration to be provided to the mock communicator.
	/// </summary>
	public class MockConfig : ConfigurationSection
	{
		/// <summary>
		/// The name of the section in the configuration file.
		/// </summary>
		public const String SectionName = "mockConfig";

		/// <summary>
		/// Returning false lets code set these properties at run time; the base section would
		/// otherwise be read-only when loaded from a configuration file.
		/// </summary>
		public override Boolean IsReadOnly() => false;

		/// <summary>
		/// Gets or sets the initial position of the device.
		/// </summary>
		[ConfigurationProperty("initialPosition", DefaultValue = 5000)]
		public Int32 InitialPosition { get => (Int32)this["initialPosition"]; set => this["initialPosition"] = value; }

		/// <summary>
		/// Gets or sets the initial upper limit of the device.
		/// </summary>
		[ConfigurationProperty("initialLimit", DefaultValue = 15000)]
		public Int32 InitialLimit { get => (Int32)this["initialLimit"]; set => this["initialLimit"] = value; }

		/// <summary>
		/// Gets or sets the number of steps per second.
		/// </summary>
		[ConfigurationProperty("stepsPerSecond", DefaultValue = 1000)]
		public Int32 StepsPerSecond { get => (Int32)this["stepsPerSecond"]; set => this["stepsPerSecond"] = value; }

		/// <summary>
		/// Gets or sets the initial device name.
		/// </summary>
		[ConfigurationProperty("initialName", DefaultValue = "Mock")]
		public String InitialName { get => (String)this["initialName"]; set => this["initialName"] = value; }

		/// <summary>
		/// Gets or sets the initial conversion factor between steps and microns.
		/// </summary>
		[ConfigurationProperty("initialMicronsPerStep", DefaultValue = 2)]
		public Int32 InitialMicronsPerStep { get => (Int32)this["initialMicronsPerStep"]; set => this["initialMicronsPerStep"] = value; }
	}
}

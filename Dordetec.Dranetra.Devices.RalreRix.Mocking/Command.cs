using System;

namespace Dordetec.Dranetra.Devices.RalreRix.Mocking
{
	/// <summary>
	/// Mock device command.
	/// </summary>
	internal abstract class Command
	{
		/// <summary>
		/// Shared by every command so movement speed comes from one setting, StepsPerSecond.
		/// </summary>
		protected MockConfig Config { get; }

		/// <summary>
		/// The config is read on each update, so a changed speed takes effect on the next tick.
		/// </summary>
		protected Command(MockConfig config) { Config = config; }

		/// <summary>
		/// Called when the command is started.
		/// </summary>
		/// <param name="state">
		/// The current state of the device.
		/// </param>
		/// <param name="time">
		/// The current time.
		/// </param>
		/// <returns>
		/// A tuple containing:<br/>
		/// A flag indicating whether the command has finished;<br/>
		/// The new state of the device;<br/>
		/// A movement object if the command send the device in motion.
		/// </returns>
		public abstract (bool finished, MockState state, Movement? movement) Start(MockState state, DateTimeOffset time);
		/// <summary>
		/// Called to update existing commands.
		/// </summary>
		/// <param name="state">
		/// The current state of the device.
		/// </param>
		/// <param name="time">
		/// The current time.
		/// </param>
		/// <param name="elapsed">
		/// The amount of time passed since the latest call.
		/// </param>
		/// <returns>
		/// A tuple containing:<br/>
		/// A flag indicating whether the command has finished;<br/>
		/// The new state of the device.
		/// </returns>
		public abstract (bool finished, MockState state) Update(MockState state, DateTimeOffset time, TimeSpan elapsed);

		/// <summary>
		/// Gets the nuber of steps needed to move for a certain amount of milliseconds
		/// </summary>
		/// <param name="elapsed">
		/// The elapsed time.
		/// </param>
		/// <returns>
		/// The nuber of steps needed to move for a certain amount of milliseconds.
		/// </returns>
		protected int GetMoveLength(TimeSpan elapsed) => (int)Math.Round(Config.StepsPerSecond * elapsed.TotalSeconds);
	}
}

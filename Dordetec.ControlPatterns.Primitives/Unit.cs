using System.Threading.Tasks;

namespace Dordetec.ControlPatterns.Primitives
{
	/// <summary>
	/// Unit type, represents the void-like result value for Task-based operations.
	/// </summary>
	internal struct Unit
	{
		/// <summary>
		/// Carries no data; lets void work reuse the Task&lt;T&gt; paths.
		/// </summary>
		public static Unit Default { get { return default(Unit); } }
	}
}

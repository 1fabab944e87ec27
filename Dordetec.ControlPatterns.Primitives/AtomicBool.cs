namespace Dordetec.ControlPatterns.Primitives
{
	/// <summary>
	/// Thread-safe flag: every read and write of the value goes through one lock.
	/// </summary>
	public class AtomicBool
	{
		private readonly object mutex = new object();
		private bool value;

		public bool Value
		{
			get
			{
				lock (mutex)
				{
					return this.value;
				}
			}
		}

		public AtomicBool(bool initialValue)
		{
			lock (this.mutex)
			{
				this.value = initialValue;
			}
		}

		/// <summary>
		/// Устанавливает желаемое значение и возвращает предыдущее.
		/// </summary>
		public bool Set(bool newValue)
		{
			lock (this.mutex)
			{
				var oldValue = this.value;
				this.value = newValue;
				return oldValue;
			}
		}

		/// <summary>
		/// Меняет внутреннее состояние типа и возвращает предыдущее его значение.
		/// </summary>
		public bool Set(bool whenTrue, bool whenFalse)
		{
			lock (this.mutex)
			{
				var oldValue = this.value;
				// Read and write share one lock, so no other Set interleaves. Set(false, true)
				// flips the value: true becomes false, false becomes true.
				this.value = oldValue ? whenTrue : whenFalse;
				return oldValue;
			}
		}

		public override string ToString()
		{
			return this.Value.ToString();
		}
	}
}

#region

using System;
using System.Runtime.Serialization;

#endregion

namespace Dordetec.Dranetra.Devices.ControlPatterns
{
	#region Interfaces

	/// <summary>
	///   An occurrence.
	/// </summary>
	public interface IOccurrence
	{
	}

	/// <summary>
	///   An occurrence that carries a value of type <typeparamref name="T" />
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public interface IOverriddenOccurrence<out T> : IOverriddenOccurrence, IOccurrence
	{
		/// <summary>
		///   Gets the value of this occurrence.
		/// </summary>
		T Current { get; }
	}

	/// <summary>
	///   An overridden occurrence that carries the previous value as well as the current.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public interface IPreviousOverriddenOccurrence<out T> : IPreviousOverriddenOccurrence, IOverriddenOccurrence, IOccurrence, IOverriddenOccurrence<T>
	{
		/// <summary>
		///   Gets the previous value of this occurrence.
		/// </summary>
		T Previous { get; }
	}

	/// <summary>
	///   An occurrence that carries a value.
	/// </summary>
	public interface IOverriddenOccurrence : IOccurrence
	{
		/// <summary>
		///   Gets the value of this occurrence.
		/// </summary>
		object Current { get; }
	}

	/// <summary>
	///   An overridden occurrence that carries the previous value as well as the current.
	/// </summary>
	public interface IPreviousOverriddenOccurrence : IOverriddenOccurrence, IOccurrence
	{
		/// <summary>
		///   Gets the previous value of this occurrence.
		/// </summary>
		object Previous { get; }
	}

	#endregion

	#region Exception Types

	/// <summary>
	///   Encapsulates an occurrence that has been raised as an exception.
	/// </summary>
	[Serializable]
	public class OccurrenceException : Exception
	{
		private readonly IOccurrence occurrence;

		/// <summary>
		///   Get the wrapped occurrence.
		/// </summary>
		public IOccurrence Occurrence
		{
			get { return occurrence; }
		}

		/// <summary>
		///   Gets whether this occurrence is an overridden occurrence.
		/// </summary>
		public bool IsOverride
		{
			// True for any occurrence carrying a current value, including ones that also carry a
			// previous value, since those interfaces extend IOverriddenOccurrence. False when the
			// occurrence is null.
			get { return Occurrence is IOverriddenOccurrence; }
		}

		/// <summary>
		///   Gets the message that describes this exception.
		/// </summary>
		public override string Message
		{
			// The message is built on each read from the occurrence's own ToString. If the
			// exception was built with a null occurrence, reading Message throws a
			// NullReferenceException.
			get { return Occurrence.ToString(); }
		}

		/// <summary>
		///   Constructs the exception instance.
		/// </summary>
		/// <param name="occurrence">The underlying occurrence.</param>
		public OccurrenceException(IOccurrence occurrence)
		{
			// Null is not rejected, so Message and IsOverride must cope with a missing occurrence.
			this.occurrence = occurrence;
		}

		/// <summary>
		///   Serialization constructor
		/// </summary>
		/// <param name="info">
		///   The <see cref="SerializationInfo" /> that holds the serialized object data about the exception being
		///   thrown.
		/// </param>
		/// <param name="context">
		///   The <see cref="StreamingContext" /> that contains contextual information about the source or
		///   destination.
		/// </param>
		protected OccurrenceException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Restores the wrapped occurrence under the same "occurrence" key that GetObjectData
			// writes. The occurrence must itself be serializable, or serializing the exception
			// fails.
			occurrence = (IOccurrence) info.GetValue("occurrence", typeof (IOccurrence));
		}

		/// <summary>
		///   Serializes this exception instance.
		/// </summary>
		/// <param name="info">
		///   The <see cref="SerializationInfo" /> that holds the serialized object data about the exception being
		///   thrown.
		/// </param>
		/// <param name="context">
		///   The <see cref="StreamingContext" /> that contains contextual information about the source or
		///   destination.
		/// </param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Written after the base data, using the key the serialization constructor reads back.
			// Renaming it on one side only breaks round-tripping.
			info.AddValue("occurrence", occurrence);
		}

		/// <summary>
		///   Converts the <see cref="OccurrenceException" /> into its string representation.
		/// </summary>
		/// <returns>The exception message.</returns>
		public override string ToString()
		{
			// Formatting a null occurrence gives an empty string here rather than throwing, unlike
			// Message.
			return string.Format("OccurrenceException: {0}", Occurrence);
		}
	}

	#endregion
}

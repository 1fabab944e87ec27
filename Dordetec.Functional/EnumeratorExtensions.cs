/*
 * Adapts an existing enumerator into an IEnumerable or a non-generic IEnumerator. It drains the
 * enumerator lazily from its current position and never disposes or resets it, so a second pass
 * yields nothing more.
 */
using System.Collections;
using System.Collections.Generic;

namespace Dordetec.Functional
{
  public static class EnumeratorExtensions
  {
    public static IEnumerable<T> ToEnumerable<T>(this IEnumerator<T> enumerator)
    {
      while (enumerator.MoveNext())
        yield return enumerator.Current;
    }

    public static IEnumerator ToNonGeneric<T>(this IEnumerator<T> generic)
    {
      while (generic.MoveNext())
        yield return generic.Current;
    }
  }
}

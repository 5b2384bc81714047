/*
 * Gives foreach loops over a Transform hierarchy without heap allocation: each static method wraps
 * a Transform in a struct whose GetEnumerator returns a struct enumerator, which foreach finds by
 * pattern rather than through an interface. One walks direct children by index; the other visits
 * every descendant before its parent and yields the root last.
 */
using UnityEngine;

public class For
{
	public static EachChildTransformContainer EachChildTransform(Transform transform)
	{
		return new EachChildTransformContainer() { transform = transform };
	}
	public static AllChildrenTransformsRecursiveContainer AllChildrenTransformsRecursive(Transform transform)
	{
		return new AllChildrenTransformsRecursiveContainer() { transform = transform };
	}

	public struct EachChildTransformContainer
	{
		public Transform transform;
		public Enumerator GetEnumerator() { return new Enumerator(transform); }
		public struct Enumerator
		{
			private Transform transform;
			private int childIndex;

			public Enumerator(Transform _transform)
			{
				transform = _transform;
				// Starts before index 0; with three children MoveNext yields 0, 1 and 2, then
				// index 3 makes Current null and ends the loop.
				childIndex = -1;
			}

			public Transform Current
			{
				get
				{
					if (transform != null && childIndex >= 0 && childIndex < transform.childCount)
					{
						return transform.GetChild(childIndex);
					}
					return null;
				}
			}

			public void Reset() { childIndex = -1; }
			public bool MoveNext() { childIndex++; return Current != null; }
		}
	}

	public struct AllChildrenTransformsRecursiveContainer
	{
		public Transform transform;
		public Enumerator GetEnumerator() { return new Enumerator(transform); }
		public struct Enumerator : System.IDisposable
		{
			private Transform transform;
			private Transform current;

			public Enumerator(Transform _transform)
			{
				transform = _transform;
				current = null;
			}

			public Transform Current { get { return current; } }

			public void Reset() { current = null; }
			public void Dispose() { }

			public bool MoveNext()
			{
				// The root is yielded last, so reaching it again ends the walk; a null root also
				// matches here on the first call, which gives an empty loop.
				if (current == transform)
				{
					current = null;
				}
				else
				{
					Transform next = null;
					if (current == null)
					{
						next = transform;
					}
					else
					{
					    next = current.GetNextSibling();
					}
					if (next == null)
					{
						current = current.parent;
					}
					else
					{
						current = next;
						while (current != null && current.childCount > 0)
						{
							current = current.GetChild(0);
						}
					}
				}
				return Current != null;
			}
		}
	}
}

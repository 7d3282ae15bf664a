/*
 * Compares two read-only lists element by element with object.Equals, treating null and empty as
 * equal. Null against an empty list gives true, and [1,2] against [1,3] gives false.
 */
using System.Collections.Generic;

namespace Microsoft.VisualStudio.DesignTools.Utility.Collections
{
	public static class ArrayHelper
	{
		public static bool Compare<T>(IReadOnlyList<T> left, IReadOnlyList<T> right)
		{
			var leftIsNull = left == null || left.Count == 0;
			var rightIsNull = right == null || right.Count == 0;

			if (leftIsNull && rightIsNull)
				return true;

			if (leftIsNull || rightIsNull)
				return false;

			if (left.Count != right.Count)
				return false;

			for (int i = 0; i < left.Count; i++)
			{
				if (!object.Equals(left[i], right[i]))
					return false;
			}

			return true;
		}
	}
}

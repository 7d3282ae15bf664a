/*
 * Assertion and failure hooks for debug builds. Every method carries Conditional("DEBUG"), so the
 * compiler omits each call from calling code compiled without the DEBUG symbol, including
 * evaluation of its arguments. Callers therefore must not rely on side effects inside those
 * arguments.
 */
using System.Diagnostics;

namespace Microsoft.VisualStudio.DesignTools.Utility.Diagnostics
{
	public static class DebugHelper
	{
		[Conditional("DEBUG")]
		public static void Assert(bool condition, string message = null, string stackTrace = null)
		{
		}

		[Conditional("DEBUG")]
		public static void Fail(string message, string stackTrace = null)
		{
		}

		[Conditional("DEBUG")]
		public static void AssertOnce(bool condition, string message = null, string stackTrace = null)
		{
		}

		[Conditional("DEBUG")]
		public static void FailOnce(string message, string stackTrace = null)
		{
		}

		[Conditional("DEBUG")]
		public static void FinalizerAssert(bool condition, string message = null, string stackTrace = null)
		{
		}

		[Conditional("DEBUG")]
		public static void FinalizerFail(string message = null, string stackTrace = null)
		{
		}

		/// <summary>
		/// The class constraint limits AssertValue to reference types, so value-type arguments fail
		/// to compile.
		/// </summary>
		[Conditional("DEBUG")]
		public static void AssertValue<T>(T value, string message = null, string stackTrace = null)
			where T : class
		{
		}

		[Conditional("DEBUG")]
		public static void AssertNonempty(string value, string message = null, string stackTrace = null)
		{
		}

		[Conditional("DEBUG")]
		private static void InternalFail(string message, bool once, string stackTrace = null)
		{
		}
	}
}

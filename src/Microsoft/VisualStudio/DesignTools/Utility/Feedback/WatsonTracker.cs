/*
 * Lists how a session ended, as an enum nested in WatsonTracker with the explicit values 0, 2 and
 * 3.
 */
namespace Microsoft.VisualStudio.DesignTools.Utility.Feedback
{
	public class WatsonTracker
	{
		public enum ShutdownReason
		{
			/// <summary>
			/// Exit the session normally.
			/// </summary>
			Normal = 0,

			/// <summary>
			/// The app crashed.
			/// </summary>
			Crash = 2,

			/// <summary>
			/// The app hung.
			/// </summary>
			Hang = 3,
		}
	}
}

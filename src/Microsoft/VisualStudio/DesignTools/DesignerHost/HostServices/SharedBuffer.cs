/*
 * Holds an editor text buffer for the designer and exposes it through ISharedBuffer. Explicit
 * interface members forward each call, property read and event subscription to matching internal
 * members, so code inside the assembly and code using the interface reach the same state.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerHost.HostServices
{
	using System;
	using Microsoft.VisualStudio.DesignTools.DesignerContract;
	using Microsoft.VisualStudio.Text;

	class SharedBuffer : ISharedBuffer
	{
		internal ITextBuffer Buffer { get; private set; }

		internal SharedBuffer (ITextBuffer textBuffer)
		{
			this.Buffer = textBuffer;
		}

		internal IHostUndoManager UndoManager { get; private set; }

		internal event EventHandler<HostDirtyStateChangedEventArgs> DirtyStateChanged;

		internal void PrepareBufferForEdit () { }

		internal void AddBufferLock () { }

		internal void ReleaseBufferLock (bool disposing) { }

		#region Interface implementations

		void ISharedBuffer.AddBufferLock ()
		{
			this.AddBufferLock ();
		}

		void ISharedBuffer.ReleaseBufferLock (bool disposing)
		{
			this.ReleaseBufferLock (disposing);
		}

		void ISharedBuffer.PrepareBufferForEdit ()
		{
			this.PrepareBufferForEdit ();
		}

		/// <summary>
		/// The class does not override ToString, so this returns the inherited object result, which
		/// is the type's full name.
		/// </summary>
		string ISharedBuffer.ToString ()
		{
			return this.ToString ();
		}

		ITextBuffer ISharedBuffer.Buffer { get { return this.Buffer; } }

		IHostUndoManager ISharedBuffer.UndoManager { get { return this.UndoManager; } }

		/// <summary>
		/// Handlers added through the interface land on the internal event, so both routes share
		/// one invocation list.
		/// </summary>
		event EventHandler<HostDirtyStateChangedEventArgs> ISharedBuffer.DirtyStateChanged {
			add { this.DirtyStateChanged += value; }
			remove { this.DirtyStateChanged -= value; }
		}

		#endregion
	}
}

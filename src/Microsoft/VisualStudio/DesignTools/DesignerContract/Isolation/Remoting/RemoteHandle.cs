/*
 * Wraps a remote object with a lifetime token obtained from it and answers liveness, identity and
 * equality through that token. Reading Value disposes the handle once the token reports the object
 * dead, so a dead handle returns default. Without a token the handle reports not alive, zero
 * identities and a null EndOfLife, yet Value still returns the object.
 */
using System;
using System.Threading;

namespace Microsoft.VisualStudio.DesignTools.DesignerContract.Isolation.Remoting
{
	[Serializable]
	public sealed class RemoteHandle<T> : IDisposable where T : IRemoteObject
	{

		public RemoteHandle(T value)
		{
			try
			{
				// Any exception from CreateLifetimeToken is swallowed and leaves the token null.
				this.lifetimeToken = value.CreateLifetimeToken();
			}
			catch
			{
			}
			this.value = value;
		}

		public override int GetHashCode()
		{
			ILifetimeToken lifetimeToken = this.lifetimeToken;
			if (lifetimeToken != null)
			{
				return lifetimeToken.GetHashCode();
			}
			return 0;
		}

		public override bool Equals(object obj)
		{
			RemoteHandle<T> remoteHandle = obj as RemoteHandle<T>;
			ILifetimeToken lifetimeToken = this.lifetimeToken;
			// Two handles are equal only when both have tokens and those tokens are equal. A
			// handle without a token equals nothing, not even itself.
			if ((remoteHandle != null) && (lifetimeToken != null))
			{
				ILifetimeToken otherLifetimeToken = remoteHandle.lifetimeToken;
				if (otherLifetimeToken != null)
				{
					return lifetimeToken.Equals(otherLifetimeToken);
				}
			}
			return false;
		}
		public void Dispose()
		{
			// Interlocked.Exchange hands the token to only one of several concurrent Dispose
			// calls, so the token is disposed once.
			ILifetimeToken lifetimeToken = Interlocked.Exchange(ref this.lifetimeToken, null);
			this.value = default(T);
			if (lifetimeToken != null)
			{
				lifetimeToken.Dispose();
			}
		}

		public bool IsAlive
		{
			get
			{
				ILifetimeToken lifetimeToken = this.lifetimeToken;
				return (lifetimeToken != null) && lifetimeToken.IsAlive;
			}
		}

		public WaitHandle EndOfLife
		{
			get
			{
				ILifetimeToken lifetimeToken = this.lifetimeToken;
				if (lifetimeToken == null)
				{
					return null;
				}
				return lifetimeToken.EndOfLife;
			}
		}
		public int ProcessSTAIdentity
		{
			get
			{
				ILifetimeToken lifetimeToken = this.lifetimeToken;
				if (lifetimeToken == null)
				{
					return 0;
				}
				return lifetimeToken.STAIdentity;
			}
		}
		public int ApartmentIdentity
		{
			get
			{
				ILifetimeToken lifetimeToken = this.lifetimeToken;
				if (lifetimeToken == null)
				{
					return 0;
				}
				return lifetimeToken.ApartmentIdentity;
			}
		}
		public T Value
		{
			get
			{
				ILifetimeToken lifetimeToken = this.lifetimeToken;
				if ((lifetimeToken != null) && !lifetimeToken.IsAlive)
				{
					this.Dispose();
				}
				return this.value;
			}
		}
		private T value;
		private ILifetimeToken lifetimeToken;
	}
}

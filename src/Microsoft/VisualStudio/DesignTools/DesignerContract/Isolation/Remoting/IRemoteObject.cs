/*
 * An object that lives across an isolation boundary and hands out tokens of its lifetime.
 */
namespace Microsoft.VisualStudio.DesignTools.DesignerContract.Isolation.Remoting
{
    public interface IRemoteObject
    {
        ILifetimeToken CreateLifetimeToken();
    }
}

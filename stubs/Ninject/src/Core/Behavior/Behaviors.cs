// Replaces Ninject 1.x: instance lifetimes (Ninject.Core.Behavior).
namespace Ninject.Core.Behavior
{
    /// <summary>
    /// A lifetime given to a binding with Using. Without one a binding is transient.
    /// </summary>
    public interface IBehavior
    {
    }

    /// <summary>
    /// One instance per kernel, created on the first request.
    /// </summary>
    public class SingletonBehavior : IBehavior
    {
    }
}

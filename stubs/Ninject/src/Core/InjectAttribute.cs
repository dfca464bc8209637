// Replaces Ninject 1.x: the [Inject] marker (Ninject.Core.InjectAttribute).
namespace Ninject.Core
{
    using System;

    /// <summary>
    /// Marks a property (public or private setter) or a method the kernel fills after construction.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class InjectAttribute : Attribute
    {
    }
}

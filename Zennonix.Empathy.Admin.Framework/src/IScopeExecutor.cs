/*
 * Runs an action inside a scope from which it resolves services by type.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using System;

    public interface IScopeExecutor
    {
        void Execute(Action<IScope> action);
    }

    public interface IScope
    {
        T Get<T>();
    }
}

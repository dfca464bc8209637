/*
 * Gives each command an injected Ninject kernel and resolves the application context, exception
 * handler, main presenter and message broker from that kernel on every access instead of holding
 * them. Subclasses therefore need only the Kernel property injected before any of these members
 * are used.
 */
using Ninject;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using System;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Commands
{
    public abstract class CommandBase
    {
        #region Dependency properties
        [Inject]
        public IKernel Kernel { get; set; }

        protected Framework.IApplicationContext ApplicationContext
        {
            // Resolves anew on each read, so whether callers get the same instance depends on the
            // kernel's bindings.
            get { return Kernel.Get<Framework.IApplicationContext>(); }
        }

        protected Empathy.Admin.Framework.IExceptionHandler ExceptionHandler
        {
            get { return Kernel.Get<Empathy.Admin.Framework.IExceptionHandler>(); }
        }

        protected IMainPresenter MainPresenter
        {
            get { return Kernel.Get<IMainPresenter>(); }
        }
        #endregion




        #region Command plumbing
        /// <summary>
        /// Broadcasts a channel using the current kernels MessageBroker facility
        /// </summary>
        /// <param name="channelName">The name of the channel</param>
        /// <param name="eventArgs">The event arguments</param>
        protected void Broadcast(string channelName, EventArgs eventArgs)
        {
            // Passes this command as the sender, so subscribers can tell which command raised the
            // channel.
            Kernel.Get<IMessageBroker>().Broadcast(channelName, this, eventArgs);
        }
        #endregion
    }
}

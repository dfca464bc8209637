/*
 * Tests the presenter base class and PresentedDockContent. Resolving FooView from a kernel loaded
 * with FooModule creates its presenter through the binding and connects it once. The presenter
 * gets broker messages on both of its subscribed channels while the view is open. Closing the view
 * disconnects it and drops its subscriptions.
 */
using System;
using System.Windows.Forms;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Ninject.Extensions.MessageBroker.Infrastructure;
using Ninject.Framework.WinForms;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;
using Zennonix.Empathy.Admin.Framework;

namespace Enterprise.Tests.Framework
{
    public interface IFooView : IView { }

    public interface IFooPresenter : IPresenter { }

    public class FooPresenter : PresenterBase<IFooView>, IFooPresenter
    {
        public int Pings, Connected, Disconnected;

        /// <summary>
        /// Both attributes route their channels to the same private method, so each broadcast on
        /// either channel adds one ping.
        /// </summary>
        [Subscribe("Foo.Ping")]
        [Subscribe("Foo.Ping2")]
        private void OnPing(object sender, EventArgs e) { Pings++; }

        /// <summary>
        /// The base method runs before the counter changes, so a count shows the base work has
        /// finished.
        /// </summary>
        protected override void OnViewConnected(IFooView view) { base.OnViewConnected(view); Connected++; }

        protected override void OnViewDisconnected(IFooView view) { base.OnViewDisconnected(view); Disconnected++; }
    }

    public class FooView : PresentedDockContent<IFooPresenter>, IFooView { }

    public class FooModule : StandardModule
    {
        public override void Load()
        {
            Bind<IFooPresenter>().To<FooPresenter>();
        }
    }

    public class PresenterTests
    {
        private static void Broadcast(IKernel kernel, string channel, object sender)
        {
            // Broadcasts with EventArgs.Empty through the channel object from the broker, so the
            // call does not depend on any subscriber.
            kernel.Components.Get<IMessageBroker>().GetChannel(channel).Broadcast(sender, EventArgs.Empty);
        }

        [Fact]
        public void PresentedDockContent_ConnectsReceivesAndReleasesOnClose()
        {
            var kernel = TestKernel.Create(new FooModule());
            using (var form = new DockForm())
            {
                form.Show();
                var view = kernel.Get<FooView>();
                var presenter = (FooPresenter)view.Presenter;
                Assert.Same(view, presenter.View);
                // Resolving the view alone connects the presenter once, before the view is shown.
                Assert.Equal(1, presenter.Connected);
                view.Show(form.DockPanel, DockState.Document);
                Application.DoEvents();

                Broadcast(kernel, "Foo.Ping", this);
                Broadcast(kernel, "Foo.Ping2", this);
                Assert.Equal(2, presenter.Pings);

                var closed = false;
                view.FormClosed += (s, e) => closed = true;
                view.Close();
                Application.DoEvents();
                Assert.True(closed);
                Assert.Equal(1, presenter.Disconnected);
                Assert.Null(presenter.View);
                Broadcast(kernel, "Foo.Ping", this);
                // The broadcast after closing is not counted, so Pings stays at 2: the presenter's
                // subscriptions were dropped.
                Assert.Equal(2, presenter.Pings);
            }
        }
    }
}

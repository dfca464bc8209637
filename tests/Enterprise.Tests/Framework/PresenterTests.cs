using System;
using System.Threading;
using System.Windows.Forms;
using Ninject.Core;
using Ninject.Core.Behavior;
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
        public Thread PingThread;

        [Subscribe("Foo.Ping")]
        [Subscribe("Foo.Ping2")]
        private void OnPing(object sender, EventArgs e) { Pings++; }

        [Subscribe("Foo.Background", Thread = DeliveryThread.Background)]
        public void OnBackground(object sender, EventArgs e) { PingThread = Thread.CurrentThread; ((ManualResetEvent)sender).Set(); }

        protected override void OnViewConnected(IFooView view) { base.OnViewConnected(view); Connected++; }

        protected override void OnViewDisconnected(IFooView view) { base.OnViewDisconnected(view); Disconnected++; }
    }

    public class FooView : PresentedDockContent<IFooPresenter>, IFooView { }

    public class Publisher
    {
        [Publish("Foo.Ping")]
        public event EventHandler Changed;

        public void Raise() { Changed(this, EventArgs.Empty); }
    }

    public class FooModule : StandardModule
    {
        public override void Load()
        {
            Bind<IFooPresenter>().To<FooPresenter>();
            Bind<FooPresenter>().To<FooPresenter>().Using(new SingletonBehavior());
        }
    }

    public class PresenterTests
    {
        private static void Broadcast(IKernel kernel, string channel, object sender)
        {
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
                Assert.Equal(2, presenter.Pings);
            }
        }

        [Fact]
        public void Broker_PublishesDeliversInBackgroundOrOnTheSubscribersContextAndKeepsSingletons()
        {
            var kernel = TestKernel.Create(new FooModule());
            var singleton = kernel.Get<FooPresenter>();
            Assert.False(kernel.Release(singleton));
            kernel.Get<Publisher>().Raise();
            Assert.Equal(1, singleton.Pings);

            var done = new ManualResetEvent(false);
            Broadcast(kernel, "Foo.Background", done);
            Assert.True(done.WaitOne(5000));
            Assert.True(singleton.PingThread.IsThreadPoolThread);

            // A UI subscription is delivered through the context current when it was made.
            var context = new RecordingContext();
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            kernel.Get<UiSubscriber>();
            SynchronizationContext.SetSynchronizationContext(previous);
            ThreadPool.QueueUserWorkItem(_ => Broadcast(kernel, "Ui.Ping", this));
            Assert.True(context.Sent.WaitOne(5000));
        }

        public class UiSubscriber
        {
            [Subscribe("Ui.Ping", Thread = DeliveryThread.GuiThread)]
            public void OnPing(object sender, EventArgs e) { }
        }

        private class RecordingContext : SynchronizationContext
        {
            public readonly ManualResetEvent Sent = new ManualResetEvent(false);
            public override void Send(SendOrPostCallback d, object state) { d(state); Sent.Set(); }
        }
    }
}

// Replaces Ninject 1.x: the WinForms MVP base (Ninject.Framework.WinForms).
namespace Ninject.Framework.WinForms
{
    using System;
    using Ninject.Core;
    using Ninject.Core.Logging;

    public interface IView
    {
        event EventHandler Shown;
    }

    public interface IPresenter
    {
        void SetView(IView view);
    }

    /// <summary>
    /// Holds the view; OnViewConnected and OnViewDisconnected are called only for non-null views.
    /// Dispose disconnects the view.
    /// </summary>
    public abstract class PresenterBase<TView> : IPresenter, IDisposable
        where TView : class, IView
    {
        private TView view;

        [Inject]
        public ILogger Logger { get; set; }

        public TView View
        {
            get
            {
                return this.view;
            }
            protected set
            {
                var old = this.view;
                if (old != null)
                {
                    old.Shown -= this.OnShown;
                    this.view = null;
                    this.OnViewDisconnected(old);
                }
                this.view = value;
                if (value != null)
                {
                    value.Shown += this.OnShown;
                    this.OnViewConnected(value);
                }
            }
        }

        public void SetView(IView view)
        {
            this.View = (TView)view;
        }

        public void Dispose()
        {
            this.View = null;
        }

        protected virtual void OnViewConnected(TView view)
        {
        }

        protected virtual void OnViewDisconnected(TView view)
        {
        }

        protected virtual void OnViewShown()
        {
        }

        private void OnShown(object sender, EventArgs e)
        {
            this.OnViewShown();
        }
    }
}

/*
 * A dockable window that receives its presenter and services by injection and wires itself to the
 * presenter as its view. Setting Presenter disconnects the old presenter, connects the new one and
 * hands it this view. Closing the window releases both the presenter and the window from the
 * kernel.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using System;
    using System.ComponentModel;
    using Ninject.Core;
    using Ninject.Framework.WinForms;
    using WeifenLuo.WinFormsUI.Docking;

    public class PresentedDockContent<TPresenter> : DockContent, IView
        where TPresenter : class, IPresenter
    {
        private TPresenter presenter;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [Inject]
        public TPresenter Presenter
        {
            get
            {
                return this.presenter;
            }
            set
            {
                // Subclasses hook into these virtual methods; the new value must be non-null
                // because SetView is called on it.
                if (this.presenter != null)
                {
                    this.OnPresenterDisconnected(this.presenter);
                }
                this.presenter = value;
                this.OnPresenterConnected(value);
                value.SetView(this);
            }
        }

        [Inject]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Ninject.Core.Logging.ILogger Logger { get; set; }

        [Inject]
        public Ninject.Core.IKernel Kernel { get; set; }

        protected virtual void OnPresenterConnected(TPresenter connectedPresenter)
        {
        }

        protected virtual void OnPresenterDisconnected(TPresenter connectedPresenter)
        {
        }

        protected override void OnClosed(EventArgs e)
        {
            if (this.presenter != null)
            {
                // Both are released from the kernel before base.OnClosed raises the Closed event.
                this.Kernel.Release(this.presenter);
            }
            this.Kernel.Release(this);

            base.OnClosed(e);
        }

        /// <summary>
        /// IView.Shown forwards handlers to the form's own Shown event.
        /// </summary>
        event EventHandler IView.Shown
        {
            add
            {
                this.Shown += value;
            }
            remove
            {
                this.Shown -= value;
            }
        }
    }
}

namespace Zennonix.Empathy.Admin.Framework
{
    using System;
    using WeifenLuo.WinFormsUI.Docking;

    /// <summary>
    /// DockPanelSuite 3.1.1 ships no public theme, and a DockPanel shows no content without one.
    /// This theme takes the factories of the library's internal default theme. Set it as
    /// dockPanel.Theme before any content is shown.
    /// </summary>
    public class DefaultDockTheme : ThemeBase
    {
        public DefaultDockTheme()
        {
            var themeType = typeof(DockPanel).Assembly.GetType("WeifenLuo.WinFormsUI.Docking.DefaultTheme", true);
            var source = ((ThemeBase)Activator.CreateInstance(themeType, true)).Extender;
            this.Extender.AutoHideStripFactory = source.AutoHideStripFactory;
            this.Extender.AutoHideWindowFactory = source.AutoHideWindowFactory;
            this.Extender.WindowSplitterControlFactory = source.WindowSplitterControlFactory;
            this.Extender.DockWindowFactory = source.DockWindowFactory;
            this.Extender.DockPaneSplitterControlFactory = source.DockPaneSplitterControlFactory;
            this.Extender.DockPaneCaptionFactory = source.DockPaneCaptionFactory;
            this.Extender.DockPaneStripFactory = source.DockPaneStripFactory;
            this.Extender.DockIndicatorFactory = source.DockIndicatorFactory;
            this.Extender.DockOutlineFactory = source.DockOutlineFactory;
            this.Extender.PaneIndicatorFactory = source.PaneIndicatorFactory;
            this.Extender.PanelIndicatorFactory = source.PanelIndicatorFactory;
        }
    }
}

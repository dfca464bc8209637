/*
 * Binds IVideoIdentSetupView to PresenterBase and adds no members of its own.
 */
using Ninject.Framework.WinForms;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
	public class VideoIdentSetupPresenter : PresenterBase<IVideoIdentSetupView>, IVideoIdentSetupPresenter
	{
	}
}

using System.Windows.Forms;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The save dialog of the system, opened with the proposed FileName.
	/// </summary>
	public class SaveFileDialogAdapter : ISaveFileDialog
	{
		public string FileName { get; set; }

		public DialogResult ShowDialog(string title, string filter, string defaultExtension)
		{
			using (var dialog = new SaveFileDialog { Title = title, Filter = filter, DefaultExt = defaultExtension, FileName = FileName, AddExtension = true })
			{
				var result = dialog.ShowDialog(Form.ActiveForm);
				if (result == DialogResult.OK)
				{
					FileName = dialog.FileName;
				}
				return result;
			}
		}
	}

	/// <summary>
	/// The open dialog of the system, for an existing file.
	/// </summary>
	public class LoadFileDialogAdapter : ILoadFileDialog
	{
		public string FileName { get; private set; }

		public DialogResult ShowDialog(string title, string filter, string defaultExtension)
		{
			using (var dialog = new OpenFileDialog { Title = title, Filter = filter, DefaultExt = defaultExtension, CheckFileExists = true })
			{
				var result = dialog.ShowDialog(Form.ActiveForm);
				if (result == DialogResult.OK)
				{
					FileName = dialog.FileName;
				}
				return result;
			}
		}
	}
}

/*
 * Shows a fixed set of screen recording parameters as caption and box rows. Each box is named
 * after its parameter key, so the key can be read back from the control. UpdateFields copies each
 * value from the presenter into its box, first moving itself to the thread that built the view
 * when needed. OnSave writes back only boxes whose text differs from the presenter's value.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The screen recording parameters of the selected tenant, one box each (named after the
	/// parameter); Save stores the changed ones.
	/// </summary>
	public class ScreenRecordingView : PresentedDockContent<IScreenRecordingPresenter>, IScreenRecordingView
	{
		/// <summary>
		/// The thread that runs the constructor, used by UpdateFields as the view's thread.
		/// </summary>
		private readonly System.Threading.Thread viewThread = System.Threading.Thread.CurrentThread;
		/// <summary>
		/// Pairs of parameter key and caption, so the length must stay even: 11 pairs give 22
		/// entries.
		/// </summary>
		private static readonly string[] captions =
		{
			"LocalRecordingEnabled", "Recording",
			"LocalRecordingRecordingMode", "Mode",
			"LocalRecorderType", "Recorder",
			"LocalRecordingStartMode", "Start mode",
			"LocalRecordingPauseAllowed", "Pause allowed",
			"LocalRecordingPath", "Recording path",
			"LocalRecordingMachinePath", "Path on the agent's machine",
			"LocalRecordingFilename", "File name",
			"LocalRecordingMaskAgentVideo", "Mask agent video",
			"LocalRecordingFrameRate", "Frame rate",
			"LocalRecordingQualityFactor", "Quality factor",
		};

		private readonly TableLayoutPanel editor;

		public ScreenRecordingView()
		{
			Text = "Screen recording";

			var toolStrip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
			toolStrip.Items.Add(EditorLayout.Button("Save", "saveButton", OnSave));
			var rows = new object[captions.Length];
			// Turns each pair into a caption and a box, e.g. i = 0 gives rows[0] = "Recording:"
			// and rows[1] a box named LocalRecordingEnabled.
			for (int i = 0; i < captions.Length; i += 2)
			{
				rows[i] = captions[i + 1] + ":";
				rows[i + 1] = Box(captions[i]);
			}
			editor = EditorLayout.Editor(rows);

			Controls.Add(editor);
			Controls.Add(toolStrip);
		}

		/// <summary>
		/// Shows the values the presenter loaded (it loads them on a pool thread).
		/// </summary>
		public void UpdateFields()
		{
			if (EditorLayout.Marshal(this, viewThread, UpdateFields))
			{
				return;
			}
			// Each box's Name is the key asked of the presenter.
			foreach (var box in Boxes())
			{
				box.Text = Presenter.GetRecordingParameter(box.Name);
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The presenter may have loaded the values before it had this view.
			UpdateFields();
		}

		private static Control Box(string name)
		{
			// LocalRecordingEnabled offers Off/On, the pause and mask parameters offer Yes/No, and
			// every other key gets a free text box.
			switch (name)
			{
				case "LocalRecordingEnabled":
					return Choice(name, "Off", "On");
				case "LocalRecordingPauseAllowed":
				case "LocalRecordingMaskAgentVideo":
					return Choice(name, "Yes", "No");
				default:
					return new TextBox { Name = name };
			}
		}

		private static ComboBox Choice(string name, params object[] values)
		{
			// The default ComboBox style also accepts typed text, so a value outside the offered
			// items can still show and be saved.
			var box = new ComboBox { Name = name };
			box.Items.AddRange(values);
			return box;
		}

		private Control[] Boxes()
		{
			// Any control in the panel that is not a Label counts as a parameter box, and its Name
			// is the key.
			return editor.Controls.Cast<Control>().Where(c => !(c is Label)).ToArray();
		}

		private void OnSave(object sender, EventArgs e)
		{
			// Compares each box with the presenter's current value, e.g. an unchanged "25" is
			// skipped. Only differing boxes are set.
			foreach (var box in Boxes().Where(b => b.Text != Presenter.GetRecordingParameter(b.Name)))
			{
				Presenter.SetRecordingParameter(box.Name, box.Text);
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SoldeNex.Net.SRS
{
	/// <summary>
	/// Pending property changes of a configuration object, written into its "history" property
	/// as one entry per save: time, user and the changed keys.
	/// </summary>
	[Serializable]
	public class ObjectHistory
	{
		private const string HistoryKey = "history";

		private string text;
		private readonly List<string> changes = new List<string>();

		public ObjectHistory(string historyText) {
			text = historyText ?? "";
		}

		public bool Changed {
			get { return changes.Count > 0; }
		}

		public void PropertyChanged(string key, string oldValue, string newValue) {
			if (key == HistoryKey) return;
			if (newValue == null) changes.Add(string.Format("{0} removed (was '{1}')", key, oldValue));
			else changes.Add(string.Format("{0}: '{1}' -> '{2}'", key, oldValue, newValue));
		}

		public void PropertyAdded(string key, string value) {
			if (key == HistoryKey) return;
			changes.Add(string.Format("{0} = '{1}'", key, value));
		}

		/// <summary>
		/// Returns the history text with one entry added for the pending changes; the returned
		/// text becomes the base of later entries.
		/// </summary>
		public string CreateUpdatedHistory(string userName) {
			StringBuilder sb = new StringBuilder(text);
			sb.AppendFormat(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss}\t{1}\t{2}\r\n",
				DateTime.Now, userName, string.Join("; ", changes.ToArray()));
			text = sb.ToString();
			return text;
		}

		public void Clear() {
			changes.Clear();
		}
	}
}

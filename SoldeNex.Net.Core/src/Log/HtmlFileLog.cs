using System;
using System.Diagnostics;
using System.Reflection;

#pragma warning disable 1591
#pragma warning disable 419

namespace SoldeNex.Net.Core.Log
{
	using System.Text;

	/// <summary>
	/// A method of storing a log as an xhtml document on a file system.
	/// </summary>
	public class HtmlFileLog : FileLog
	{
		// The bytes of the closing table tag line which is written near the end of the html/xhtml file.
		private static readonly byte[] TableBinary = new byte[] { 9, 60, 47, 116, 97, 98, 108, 101, 62 };

		private string title = "Log: {0:MM/dd/yyyy}";
		private readonly KeyValueList styles = new KeyValueList(new[]
		{
			new KeyValue("body", "font-family: Verdana; font-size: 80%; background-color: #f8f8f8; color: #222222; margin: 0;"),
			new KeyValue("h1",   "font-size: 120%;"),
			new KeyValue("table", "width: 100%;"),
			new KeyValue("th",    "text-align: left;"),
			new KeyValue("tr.debug", "color: #555555;"),
			new KeyValue("tr.info",  ""),
			new KeyValue("tr.warn",  "color: #cccc00;"),
			new KeyValue("tr.error", "color: #ff2222;"),
			new KeyValue("tr.fatal", "background-color: #ff0000;"),
		});

		private string headerText = "<h1>Log: {0:MM/dd/yyyy}</h1>";
		private string footerText = "<h3>Filename: {1}</h3>";

		/// <summary>
		/// Gets or sets the title of this html document. This property affects the title of new html (xhtml) files only.
		/// Included is two formatting parameters:
		/// 0: The current date and time.
		/// 1: The file name of this object.
		/// The default value is: "Log: {0:MM/dd/yyyy}".
		/// </summary>
		public string Title	{
			get { return title; }
			set { title = value; }
		}

		/// <summary>
		/// Gets a KeyValueList for storing css element definitions which will affect this html document.
		/// This property affects new html (xhtml) files only.
		/// </summary>
		public KeyValueList Styles {
			get { return styles; }
		}

		/// <summary>
		/// Gets or sets the html header text to be written to the html document.
		/// This affects new html (xhtml) files only.
		/// Included is two formatting parameters:
		/// 0: The current date and time.
		/// 1: The file name of this object.
		/// The default value is: "&lt;h1&gt;Log: {0:MM/dd/yyyy}&lt;/h1&gt;".
		/// </summary>
		public string HeaderText {
			get { return headerText; }
			set { headerText = value; }
		}

		/// <summary>
		/// Gets or sets the html footer text to be written to the html document.
		/// Included is two formatting parameters:
		/// 0: The current date and time.
		/// 1: The file name of this object.
		/// The default value is: "&lt;h3&gt;Filename: {1}&lt;/h3&gt;".
		/// </summary>
		public string FooterText {
			get { return footerText; }
			set { footerText = value; }
		}

		/// <summary>
		/// Creates a new instance of HTMLFileLog.
		/// </summary>
		/// <param name="fileNameFormat">The format of the file name. This property cannot be null or empty, and it MUST be a
		/// valid format, ie File name: Log_{0:MM-dd-yyyy}.txt.</param>
		public HtmlFileLog(string fileNameFormat) : base(fileNameFormat)
		{
		}

		private void WriteHtml(string type, string cssClass, string message)
		{
			// Frames 0 and 1 are this method and the public level method that called it. Any
			// further frames whose declaring type implements ILog are skipped, so the recorded
			// caller is the first method outside the logging classes.
			StackTrace stackTrace = new StackTrace();
			MethodBase caller = null;
			int frame = 2;
			while (stackTrace.FrameCount > frame && typeof(ILog).IsAssignableFrom((caller = stackTrace.GetFrame(frame).GetMethod()).ReflectedType)) {
				frame++;
			}
			// If the stack is two frames or shorter, no caller is found and the entry is dropped
			// without writing anything.
			if (caller == null) {
				return;
			}

			// The ampersand must be escaped first. Escaping it after the angle brackets would turn
			// "&lt;" into "&amp;lt;".
			StringBuilder value = new StringBuilder(message);
			value.Replace("&", "&amp;");
			value.Replace("<", "&lt;");
			value.Replace(">", "&gt;");
			value.Replace("\t", "<tab/>");
			// Carriage returns are removed so that a "\r\n" pair becomes one break tag rather than
			// two.
			value.Replace("\r", null);
			value.Replace("\n", "<br/>");

			string row = string.Format(@"		<tr class=""{0}"">
			<td>{1:d}&nbsp;{1:T}</td>
			<td>{2}</td>
			<td title=""{3}.{4}"">{4}</td>
			<td>{5}</td>
		</tr>
", cssClass, DateTime.Now, type, caller.ReflectedType.FullName, caller.Name, value);

			// The lock keeps concurrent rows from interleaving in the file. The formatting above
			// runs outside the lock to keep the time it is held short.
			lock (this) {
				WriteLine(row);
			}
		}

		protected override void OnFileOpened(FileEventArgs e)
		{
			// A new, empty file gets the full document head, style block and table header. Format
			// argument 0 is the current time and argument 1 is the file name.
			if (e.FileStream.Length == 0) {
				StringBuilder headerData = new StringBuilder(16384);
				headerData.Append(@"<?xml version=""1.0"" encoding=""utf-8""?>
<!DOCTYPE HTML PUBLIC ""-//W3C//DTD XHTML 1.1//EN"" ""http://www.w3.org/TR/xhtml11/DTD/xhtml11.dtd"">
<html xmlns=""http://www.w3.org/1999/xhtml"" xml:lang=""en"">
<head>
	<title>");
				headerData.AppendFormat(title, DateTime.Now, e.FileName);
				headerData.Append(@"</title>
	<meta http-equiv=""Content-Type"" content=""text/html; charset=utf8"" />
	<style>");

				foreach (KeyValue kv in styles) {
					headerData.AppendFormat(@"
		{0} {{ {1} }}", kv.Key, kv.Value);
				}

				headerData.Append(@"
	</style>
</head>
<body>
	");
				headerData.AppendFormat(headerText, DateTime.Now, e.FileName);
				headerData.Append(@"
	<table>
		<tr>
			<th>Timestamp</th>
			<th>Level</th>
			<th>Method</th>
			<th width=""100%"">Message</th>
		</tr>
");
				byte[] buffer = Encoding.UTF8.GetBytes(headerData.ToString());
				e.FileStream.Write(buffer, 0, buffer.Length);
			}
			else {
				// An existing file is reopened read/write so that its tail can be inspected and
				// truncated.
				e.FileStream.Close();
				e.FileStream = new System.IO.FileStream(e.FileName, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read);
				System.IO.Stream stream = e.FileStream;

				// Only the last 1024 bytes are searched for the closing table tag. For a 5000-byte
				// file, the search starts at byte 3976.
				long seekIndex = stream.Seek(Math.Max(0, stream.Length - 1024), System.IO.SeekOrigin.Begin);
				byte[] buffer = new byte[stream.Length - seekIndex];
				stream.Read(buffer, 0, buffer.Length);

				// Because the loop bound is the buffer length minus the tag length, a tag ending
				// exactly at the last byte is not matched.
				int max = buffer.Length - TableBinary.Length;
				for (int i = 0; i < max; i++) {
					bool found = true;
					for (int j = 0; j < TableBinary.Length; j++) {
						if (buffer[i + j] != TableBinary[j]) {
							found = false;
							break;
						}
					}
					if (found) {
						// The old "</table>" footer is cut off, so new rows continue the existing
						// table. OnFileClosing writes the footer again.
						stream.SetLength(seekIndex + i);
						break;
					}
				}
			}
			base.OnFileOpened(e);
		}

		protected override void OnFileClosing(FileEventArgs e)
		{
			// The footer closes the table and the html document. It is written each time the file
			// closes.
			StringBuilder footer = new StringBuilder();
			footer.Append(@"	</table>
	");
			footer.AppendFormat(this.footerText, DateTime.Now, e.FileName);
			footer.Append(@"
</body>
</html>");
			byte[] buffer = Encoding.UTF8.GetBytes(footer.ToString());
			e.FileStream.Write(buffer, 0, buffer.Length);
			base.OnFileClosing(e);
		}

		public override void Debug(string message)
		{
			// Debug is written only when Level is exactly Debug. The other levels use Level <=
			// threshold, with None disabling them.
			if (Level == LogLevel.Debug) {
				WriteHtml("DEBUG", "debug", message);
			}
		}

		public override void Debug(string format, params object[] args)
		{
			if (Level == LogLevel.Debug) {
				WriteHtml("DEBUG", "debug", string.Format(format, args));
			}
		}

		public override void Info(string message)
		{
			if (Level != LogLevel.None && Level <= LogLevel.Info) {
				WriteHtml("INFO", "info", message);
			}
		}

		public override void Info(string format, params object[] args)
		{
			if (Level != LogLevel.None && Level <= LogLevel.Info) {
				WriteHtml("INFO", "info", string.Format(format, args));
			}
		}

		public override void Warn(string message)
		{
			if (Level != LogLevel.None && Level <= LogLevel.Warn) {
				WriteHtml("WARN", "warn", message);
			}
		}

		public override void Warn(string format, params object[] args)
		{
			if (Level != LogLevel.None && Level <= LogLevel.Warn) {
				WriteHtml("WARN", "warn", string.Format(format, args));
			}
		}

		public override void Error(string message)
		{
			if (Level != LogLevel.None && Level <= LogLevel.Error) {
				WriteHtml("ERROR", "error", message);
			}
		}

		public override void Error(string format, params object[] args)
		{
			if (Level != LogLevel.None && Level <= LogLevel.Error) {
				WriteHtml("ERROR", "error", string.Format(format, args));
			}
		}

		public override void Fatal(string message)
		{
			if (Level != LogLevel.None && Level <= LogLevel.Fatal) {
				WriteHtml("FATAL", "fatal", message);
			}
		}

		public override void Fatal(string format, params object[] args)
		{
			if (Level != LogLevel.None && Level <= LogLevel.Fatal) {
				WriteHtml("FATAL", "fatal", string.Format(format, args));
			}
		}
	}
}

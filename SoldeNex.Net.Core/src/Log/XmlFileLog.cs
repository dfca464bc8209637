using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;

namespace SoldeNex.Net.Core.Log
{
	using System.Text;

	/// <summary>
	/// 	Der Logger loggt in XML-Dateien.<para/>
	/// 	Die Konfiguration erfolgt über die Properties:
	/// 	<see cref="RootTag"/>: Der Name des Wurzelelements.<para/>
	/// 	<see cref="ItemTag"/>: Der Name der Log-Einträge der einzelnen Nachrichten.<para/>
	/// 	<see cref="Namespaces"/> enthält eine Map von Namespaces die dem Root-Element
	/// 	hinzugefügt wird, z.B. "soap":"http://schemas.xmlsoap.org/soap/envelope/".<para/>
	/// 	<see cref="TimestampTag"/> Gibt an, ob die Zeit des Eintrags durch ein Attribut
	/// 	oder ein Element im Standardformat angezeigt wird.<para/>
	/// 	<see cref="TypeTag"/> siehe <see cref="TimestampTag"/>.<para/>
	/// 	<see cref="MethodTag"/> Dient zur Konfiguration der Methodenangabe siehe <see cref="TimestampTag"/>.<para/>
	/// 	<see cref="ShortMethodTag"/> Dient zur Konfiguration der Methodenangabe ohne Klassenname, 
	/// 	siehe <see cref="TimestampTag"/>.<para/>
	/// 	<see cref="MessageTag"/> Attribut oder Element für die eigentliche Log-Mitteilung.<para/>
	/// 	<see cref="Formatting"/> Für die Lesbarkeit werden die Log-Einträge eingerückt ausgegeben.
	/// </summary>
	public class XmlFileLog : FileLog
    {
        #region Fields

        // String-Members
        private string rootTag = "Log";
        /// <summary>
        /// Name of each entry element; the setter rejects null or empty values.
        /// </summary>
        private string itemTag = "LogEntry";
        /// <summary>
        /// Controls the two-space entry indent and four-space child indent in WriteXml.
        /// </summary>
        private bool indented = true;

        // Namespaces Collection.
        private readonly KeyValueList namespaces = new KeyValueList();

        // Configures the containment of the log entry properties.
        private readonly XmlFileTag timestampTag = new XmlFileTag("Timestamp", true);
        private readonly XmlFileTag typeTag = new XmlFileTag("Type", true);
        private readonly XmlFileTag methodTag = new XmlFileTag("Method", true);
        /// <summary>
        /// Has no tag name, so the short method name is off unless the caller sets one.
        /// </summary>
        private readonly XmlFileTag shortMethodTag = new XmlFileTag(null, true);
        private readonly XmlFileTag messageTag = new XmlFileTag("Message", true);
        #endregion

        #region Properties

        #region String properties

        /// <summary>
        /// Gets or sets the name of the root element. The default value is "Log".
        /// </summary>
        public string RootTag
        {
            get
            {
                return this.rootTag;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    // An empty root name would produce an invalid start tag and an end tag that
                    // OnFileOpened could not find.
                    throw new ArgumentException("RootTag must not be null or empty", "value");
                }
                this.rootTag = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the log message elements. The default value is "LogEntry".
        /// </summary>
        public string ItemTag
        {
            get
            {
                return this.itemTag;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("ItemTag must not be null or empty", "value");
                }
                this.itemTag = value;
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets the <see cref="Formatting"/> of the xml file.
        /// </summary>
        public Formatting Formatting
        {
            get
            {
                // Only Indented and None are kept; any other Formatting value is stored as None.
                return indented ? Formatting.Indented : Formatting.None;
            }
            set
            {
                this.indented = value == Formatting.Indented;
            }
        }

        /// <summary>
        ///     Gets the namespaces that should be included as attribute of the root element.
        ///     <example>
        ///         <code>Namespaces.Add("soap", "http://schemas.xmlsoap.org/soap/envelope/");</code>
        ///     </example>
        /// </summary>
        public KeyValueList Namespaces
        {
            get
            {
                return this.namespaces;
            }
        }

        #region Tags

        /// <summary>
        /// Gets the tag configuration for the timestamp.
        /// </summary>
        public XmlFileTag TimestampTag
        {
            get { return this.timestampTag; }
        }

        /// <summary>
        /// Gets the tag configuration for the type.
        /// </summary>
        public XmlFileTag TypeTag
        {
            get { return this.typeTag; }
        }

        /// <summary>
        /// Gets the tag configuration for the method name.
        /// </summary>
        public XmlFileTag MethodTag
        {
            get { return this.methodTag; }
        }

        /// <summary>
        /// Gets the tag configuration for the short method name.
        /// </summary>
        public XmlFileTag ShortMethodTag
        {
            get { return this.shortMethodTag; }
        }

        /// <summary>
        /// Gets the tag configuration for the message.
        /// </summary>
        public XmlFileTag MessageTag
        {
            get { return this.messageTag; }
        }
        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlFileLog"/> class.
        /// </summary>
        public XmlFileLog(string fileNameFormat) : base(fileNameFormat)
        {
        }
        #endregion

        #region Private Helper Methods
        /// <summary>
        /// 	Helper method for writing an xml log entry.
        /// </summary>
        /// <param name="type">Type of the log entry.</param>
        /// <param name="message">Actual log entry.</param>
        private void WriteXml(string type, string message)
        {
            StackTrace trace = new StackTrace();
            MethodBase method = null;

            // skip ILog.* frames
            for (int i = 2; trace.FrameCount > i && typeof(ILog).IsAssignableFrom((method = trace.GetFrame(i).GetMethod()).ReflectedType); i++)
            { }

            // Returns without writing when no caller frame exists past the first two, so such
            // messages are dropped.
            if (method == null)
            {
                return;
            }

			// Before we grab the lock on the StreamWriter we generate 
			// the string to write.
			StringBuilder stringBuilder = new StringBuilder(indented ? "  <" : "<");
			stringBuilder.Append(this.itemTag);

			if (this.timestampTag.IsDefinedAsAttribute)
			{
                // Invariant culture makes the timestamp format the same on every machine's locale.
                stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                    " {0}=\"{1}\"", this.timestampTag.TagName, DateTime.Now);
			}
			if (this.typeTag.IsDefinedAsAttribute)
			{
				// The type text is not escaped; it only ever comes from the fixed level names in
				// this class.
				stringBuilder.AppendFormat(
					" {0}=\"{1}\"", this.typeTag.TagName, type);
			}
			if (this.methodTag.IsDefinedAsAttribute)
			{
				stringBuilder.AppendFormat(" {0}=\"{1}.{2}\"", 
					this.methodTag.TagName, XmlAttributeString(method.ReflectedType.FullName), XmlAttributeString(method.Name));
			}
			if (this.shortMethodTag.IsDefinedAsAttribute)
			{
				stringBuilder.AppendFormat(" {0}=\"{1}\"", 
					this.shortMethodTag.TagName, XmlAttributeString(method.Name));
			}
			if (this.messageTag.IsDefinedAsAttribute)
			{
				stringBuilder.AppendFormat(" {0}=\"{1}\"", 
					this.messageTag.TagName, XmlAttributeString(message));
			}
			// A child element is needed if any tag is an element; otherwise the entry ends as
			// self-closing.
			if (this.timestampTag.IsDefinedAsElement || this.typeTag.IsDefinedAsElement || 
				this.methodTag.IsDefinedAsElement || this.shortMethodTag.IsDefinedAsElement || 
				this.messageTag.IsDefinedAsElement)
			{

				stringBuilder.Append(">\r\n");
				string indent = indented ? "    " : "";

                if (this.timestampTag.IsDefinedAsElement)
                {
                    stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                        "{0}<{1}>{2}</{1}>\r\n", indent, this.timestampTag.TagName,
                        DateTime.Now);
                }
                if (this.typeTag.IsDefinedAsElement)
				{
					stringBuilder.AppendFormat(
						"{0}<{1}>{2}</{1}>\r\n", indent, this.typeTag.TagName, type);
				}
				if (this.methodTag.IsDefinedAsElement)
				{

					stringBuilder.AppendFormat("{0}<{1}>{2}.{3}</{1}>\r\n", indent, 
						this.methodTag.TagName, XmlElementString(method.ReflectedType.FullName), XmlElementString(method.Name));
				}
				if (this.shortMethodTag.IsDefinedAsElement)
				{
					stringBuilder.AppendFormat("{0}<{1}>{2}</{1}>\r\n", indent, 
						this.shortMethodTag.TagName, XmlElementString(method.Name));
				}
				if (this.messageTag.IsDefinedAsElement)
				{
					stringBuilder.AppendFormat("{0}<{1}>{2}</{1}>\r\n", indent, 
						this.messageTag.TagName, XmlElementString(message));
				}

				// The closing tag uses the same two-space indent as the opening tag.
				stringBuilder.AppendFormat(
					"{0}</{1}>\r\n", indented ? "  " : "", this.itemTag);
			} 
			else 
			{
				stringBuilder.Append("/>\r\n");
			}
			
			// The string is built before the lock, so the lock is held only for the write.
			string xml = stringBuilder.ToString();

			// OK, and the final write to the file.
			lock (this)
			{
				this.WriteLine(xml);
			}
		}

        // Quick and dirty XML string encoding.
        private static string XmlAttributeString(string text)
        {
            // The ampersand must be replaced first, or the entities added afterwards would be
            // escaped twice.
            StringBuilder xml = new StringBuilder(text);
            xml.Replace("&", "&amp;");
            xml.Replace("<", "&lt;");
            xml.Replace(">", "&gt;");
            xml.Replace("\"", "&quot;");
            return xml.ToString();
        }
        /// <summary>
        /// Quotes are left as they are, since they need no escaping in element text.
        /// </summary>
        private static string XmlElementString(string text)
        {
            StringBuilder xml = new StringBuilder(text);
            xml.Replace("&", "&amp;");
            xml.Replace("<", "&lt;");
            xml.Replace(">", "&gt;");
            return xml.ToString();
        }

        #endregion

        #region Inherited Methods
        /// <summary>
        /// Raises the FileOpened event.
        /// </summary>
        /// <param name="e">
        /// Holds the <see cref="FileStream"/> and the file-name.
        /// </param><remarks>
        /// An Xml-Prolog and the Root-element will be written
        /// to the file if it's new.
        /// </remarks>
        protected override void OnFileOpened(FileEventArgs e)
        {
            // An empty file gets the XML prologue and the open root tag; a non-empty file is
            // reopened and its root end tag removed.
            if (e.FileStream.Length == 0)
            {
                // Write the prologue if a new file is created
                StringBuilder root = new StringBuilder(
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n");
                root.AppendFormat("<{0}", this.rootTag);
                foreach (KeyValue namespc in this.namespaces)
                {
                    root.AppendFormat(
                        " {0}=\"{1}\"", namespc.Key, XmlAttributeString(namespc.StringValue));
                }
                root.Append(">\r\n");

                byte[] prologue = Encoding.UTF8.GetBytes(root.ToString());

                e.FileStream.Write(prologue, 0, prologue.Length);
            }
            else
            {
                // Re-open the filestream with ReadWrite access
                e.FileStream.Close();
                // The handler replaces the stream; the base class has to pick up e.FileStream
                // after this call.
                e.FileStream = new FileStream(e.FileName,
                    FileMode.Open, FileAccess.ReadWrite, FileShare.Read);

                FileStream stream = e.FileStream;

                // remove from the root end tag on;
                // read the last max. 1 kb to search for the root end tag
                long pos = stream.Seek(Math.Max(0, stream.Length - 1024), SeekOrigin.Begin);
                // Reads at most the last 1024 bytes; for a 300-byte file pos is 0 and the whole
                // file is read.
                byte[] buffer = new Byte[stream.Length - pos];
                byte[] endTag = Encoding.UTF8.GetBytes(string.Format("</{0}>", this.rootTag));

                stream.Read(buffer, 0, buffer.Length);

                // Example: a 1024-byte buffer with the 6-byte end tag "</Log>" is scanned at
                // positions 0 through 1017.
                int absMax = buffer.Length - endTag.Length;
                for (int searchPos = 0; searchPos < absMax; searchPos++)
                {
                    bool found = true;
                    for (int tagPos = 0; tagPos < endTag.Length; tagPos++)
                    {
                        if (buffer[searchPos + tagPos] != endTag[tagPos])
                        {
                            found = false;
                            break;
                        }
                    }

                    if (found)
                    {
                        // We found the starting index of the end tag
                        stream.SetLength(pos + searchPos);
                        break;
                    }
                }
            }

            base.OnFileOpened(e);
        }

        /// <summary>
        /// Raises the FileClosing event.
        /// </summary>
        /// <param name="e">
        /// Holds the <see cref="FileStream"/> and the file-name.
        /// </param>
        protected override void OnFileClosing(FileEventArgs e)
        {
            // Always appends the root end tag, so each close leaves a well-formed document that
            // the next open trims again.
            byte[] root = Encoding.UTF8.GetBytes(string.Format("</{0}>\r\n", this.rootTag));
            e.FileStream.Write(root, 0, root.Length);
            base.OnFileClosing(e);
        }
        #endregion

        #region Log-Methods

        /// <summary>Writes a debug message.</summary>
        public override void Debug(string message)
        {
            if (this.Level == LogLevel.Debug)
            {
                this.WriteXml("DEBUG", message);
            }
        }

        /// <summary>Writes a debug message.</summary>
        public override void Debug(string format, params object[] args)
        {
            if (this.Level == LogLevel.Debug)
            {
                this.WriteXml("DEBUG", string.Format(format, args));
            }
        }

        /// <summary>Writes an info message.</summary>
        public override void Info(string message)
        {
            if (this.Level != LogLevel.None && this.Level <= LogLevel.Info)
            {
                this.WriteXml("INFO", message);
            }
        }

        /// <summary>Writes an info message.</summary>
        public override void Info(string format, params object[] args)
        {
            if (this.Level != LogLevel.None && this.Level <= LogLevel.Info)
            {
                this.WriteXml("INFO", string.Format(format, args));
            }
        }

        /// <summary>Writes a warning message.</summary>
        public override void Warn(string message)
        {
            if (this.Level != LogLevel.None && this.Level <= LogLevel.Warn)
            {
                this.WriteXml("WARN", message);
            }
        }

        /// <summary>Writes a warning message.</summary>
        public override void Warn(string format, params object[] args)
        {
            if (this.Level != LogLevel.None && this.Level <= LogLevel.Warn)
            {
                this.WriteXml("WARN", string.Format(format, args));
            }
        }

        /// <summary>Writes an error message.</summary>
        public override void Error(string message)
        {
            if (this.Level != LogLevel.None && this.Level <= LogLevel.Error)
            {
                this.WriteXml("ERROR", message);
            }
        }

        /// <summary>Writes an error message.</summary>
        public override void Error(string format, params object[] args)
        {
            if (this.Level != LogLevel.None && this.Level <= LogLevel.Error)
            {
                this.WriteXml("ERROR", string.Format(format, args));
            }
        }

        /// <summary>Writes a fatal message.</summary>
        public override void Fatal(string message)
        {
            if (this.Level != LogLevel.None && this.Level <= LogLevel.Fatal)
            {
                this.WriteXml("FATAL", message);
            }
        }

        /// <summary>Writes a fatal message.</summary>
        public override void Fatal(string format, params object[] args)
        {
            if (this.Level != LogLevel.None && this.Level <= LogLevel.Fatal)
            {
                this.WriteXml("FATAL", string.Format(format, args));
            }
        }
        #endregion
	}
}

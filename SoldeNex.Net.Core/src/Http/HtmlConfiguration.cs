/*
 * XML-serializable text settings for HTML pages, with defaults set by field initializers; several
 * defaults contain HTML markup. The constructor sets ProductName from the full name of the type
 * that declares the entry assembly's entry point.
 */
using System;
using System.Xml.Serialization;
using System.Reflection;

namespace SoldeNex.Net.Core.Http
{
	[Serializable()]
	public class HtmlConfiguration
	{
		private string productName;

		[XmlIgnore]
		public static HtmlConfiguration Default
		{
			// Returns a new instance on each call, so changes made to one are not shared.
			get { return new HtmlConfiguration(); }
		}

		public string ProductName
		{
			get { return this.productName; }
			set { this.productName = value; }
		}

		public string ServerName
		{
			get { return this.serverName; }
			set { this.serverName = value; }
		}

		public string IndexText
		{
			get { return this.indexText; }
			set { this.indexText = value; }
		}

		public string PageText
		{
			get { return this.pageText; }
			set { this.pageText = value; }
		}

		public string CopyrightText
		{
			get { return this.copyrightText; }
			set { this.copyrightText = value; }
		}

		public string TestHeaderText
		{
			get { return this.testHeaderText; }
			set { this.testHeaderText = value; }
		}

		public string TestText
		{
			get { return this.testText; }
			set { this.testText = value; }
		}

		public string ExampleHeaderText
		{
			get { return this.exampleHeaderText; }
			set { this.exampleHeaderText = value; }
		}

		public string ExampleText
		{
			get { return this.exampleText; }
			set { this.exampleText = value; }
		}

		#region Implementation

		private string serverName = "GAdvance-CoreHttpServer/1.0.0";
		private string indexText = @"The following operations are supported. For a formal definition, please review the documentation.";
		private string pageText = @"Click <a href=""/"">here</a> for a complete list of operations.";
		private string copyrightText = @"Copyright &copy; 2000-2007 <a href=""http://www.vendor.example"" target=""_blank"">Sample Vendor Ltd</a> - All Rights Reserved.";
		private string testHeaderText = @"Test";
		private string testText = @"To test the operation using the HTTP POST protocol, click the 'Invoke' button.";
		private string exampleHeaderText = @"HTTP POST";
		private string exampleText = @"The following is a sample HTTP POST request. The <font class=""value"">placeholders</font> shown need to be replaced with actual values.";

		#endregion

		public HtmlConfiguration()
		{
			// XmlSerializer runs this constructor before it assigns properties, so a ProductName
			// read from XML replaces this value.
			Type entryClass = System.Reflection.Assembly.GetEntryAssembly().EntryPoint.ReflectedType;
			this.ProductName = entryClass.FullName;
		}
	}
}

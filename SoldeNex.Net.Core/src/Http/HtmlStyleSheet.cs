using System;
using System.Collections.Generic;
using System.IO;

namespace SoldeNex.Net.Core.Http
{
    /// <summary>
    /// Maps CSS selectors to declaration text; selector keys ignore case, so "BODY" and "body"
    /// share one entry.
    /// </summary>
    public class HtmlStyleSheet
    {
        private readonly Dictionary<string, string> styleClasses =
            new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        private static readonly object syncRoot = new object();
        private static HtmlStyleSheet soldeNex;
        private static HtmlStyleSheet microsoft;

        public HtmlStyleSheet()
        {
        }

        public string this[string styleClass]
        {
            get
            {
                string value;
                // A missing selector gives null; the setter adds or overwrites the entry.
                styleClasses.TryGetValue(styleClass, out value);
                return value;
            }
            set { styleClasses[styleClass] = value; }
        }

        public static HtmlStyleSheet SoldeNex
        {
            get
            {
                // The check runs inside the lock, so the sheet is built once and no caller gets it
                // before it is filled.
                lock (syncRoot)
                {
                    if (soldeNex == null)
                    {
                        soldeNex = new HtmlStyleSheet();
                        soldeNex["body"] =
                            "color: #848383; background-color: white; font-family: Tahoma; font-size: 11px; margin-left: 0px; margin-top: 0px;";
                        soldeNex["#content"] =
                            "margin-left: 30px; font-size: 11px; padding-bottom: 2em;";
                        soldeNex["a:link"] =
                            "color: #333333; text-decoration: underline;";
                        soldeNex["a:visited"] =
                            "color: #333333; text-decoration: underline;";
                        soldeNex["a:active"] =
                            "color: #333333; text-decoration: underline;";
                        soldeNex["a:hover"] =
                            "color: #990000; text-decoration: underline;";
                        soldeNex["p"] =
                            "color: #848383; margin-top: 0px; margin-bottom: 12px; font-family: Tahoma; font-size: 11px;";
                        soldeNex["pre"] =
                            "color: #333333; background-color: #e5e5e5; padding: 5px; font-family: Lucida Console; font-size: x-small; margin-top: -5px; margin-right: 25px; border: 1px #8E9CA9 solid;";
                        soldeNex["td"] =
                            "color: #848383; font-family: Tahoma; font-size: 11px; vertical-align: top;";
                        soldeNex["h2"] =
                            "font-family: Tahoma; font-size: 18px; font-weight: bold; color: #333333; margin-top: 25px; margin-bottom: 10px; border-top: 1px solid #C0C0C0; margin-left: -15px;";
                        soldeNex["h3"] =
                            "font-family: Tahoma; font-size: 12px; font-weight: bold; color: #8D9BA9; margin-left: -15px; margin-top: 10px; margin-bottom: 10px;";
                        soldeNex["ul"] =
                            "margin-top: 10px; margin-left: 20px;";
                        soldeNex["ol"] =
                            "margin-top: 10px; margin-left: 20px;";
                        soldeNex["li"] =
                            "margin-top: 10px; color: #000000;";
                        soldeNex["font.value"] =
                            "color: darkblue; font: bold;";
                        soldeNex["font.key"] =
                            "color: darkgreen; font: bold;";
                        soldeNex[".heading1"] =
                            "color: white; font-family: Tahoma; font-size: 26px; font-weight: normal; background-color: #8E9CA9; margin-top: 0px; margin-bottom: 0px; margin-left: -30px; padding-top: 10px; padding-bottom: 3px; padding-left: 15px; width: 105%;";
                        soldeNex[".button"] =
                            "background-color: #e5e5e5; font-family: Tahoma; font-size: 1em; border-top: #cccccc 1px solid; border-bottom: #666666 1px solid; border-left: #cccccc 1px solid; border-right: #666666 1px solid;";
                        soldeNex[".header"] =
                            "color: #000000; background: #e5e5e5; font-family: Tahoma; font-size: 11px; font-weight: normal; border-bottom: 1px solid #e5e5e5; padding-top: 2px; padding-bottom: 2px;";
                        soldeNex[".text"] =
                            "color: #848383; font-family: Tahoma; font-weight: normal; font-size: 11px; margin-top: 8px; margin-bottom: 0px; margin-left: 32px;";
                        soldeNex[".reqtext"] =
                            "color: #000000; font-family: Tahoma; font-weight: normal; font-size: 11px; margin-top: 8px; margin-bottom: 0px; margin-left: 32px;";
                        soldeNex[".input"] =
                            "font-family: Tahoma; font-size: 11px;";
                        soldeNex[".intro"] =
                            "font-family: Tahoma; font-size: 11px; margin-left: -15px;";
                        soldeNex[".copy"] =
                            "font-family: Tahoma; font-size: 11px; color: #787575; text-align:center;";
                    }
                }
                return soldeNex;
            }
        }

        public static HtmlStyleSheet Microsoft
        {
            get
            {
                // Built once under the lock, like the other built-in sheet.
                lock (syncRoot)
                {
                    if (microsoft == null)
                    {
                        // Every caller shares this one instance, so setting an entry on it changes
                        // the style for all later writers.
                        microsoft = new HtmlStyleSheet();
                        microsoft["body"] =
                            "color: #000000; background-color: white; font-family: Tahoma; margin-left: 0px; margin-top: 0px;";
                        microsoft["#content"] =
                            "margin-left: 30px; font-size: .9em; padding-bottom: 2em;";
                        microsoft["a:link"] =
                            "color: #336699; font-weight: bold; text-decoration: underline;";
                        microsoft["a:visited"] =
                            "color: #6699cc; font-weight: bold; text-decoration: underline;";
                        microsoft["a:active"] =
                            "color: #336699; font-weight: bold; text-decoration: underline;";
                        microsoft["a:hover"] =
                            "color: #cc3300; font-weight: bold; text-decoration: underline;";
                        microsoft["p"] =
                            "color: #000000; margin-top: 0px; margin-bottom: 12px; font-family: Tahoma;";
                        microsoft["pre"] =
                            "background-color: #e5e5cc; padding: 5px; font-family: Lucida Console; font-size: x-small; margin-top: -5px; border: 1px #f0f0e0 solid;";
                        microsoft["td"] =
                            "color: #000000; font-family: Tahoma; font-size: .9em; vertical-align:top;";
                        microsoft["h2"] =
                            "font-size: 1.6em; font-weight: bold; margin-top: 25px; margin-bottom: 10px; border-top: 1px solid #003366; margin-left: -15px; color: #003366;";
                        microsoft["h3"] =
                            "font-size: 1.2em; color: #000000; margin-left: -15px; margin-top: 10px; margin-bottom: 10px;";
                        microsoft["ul"] =
                            "margin-top: 10px; margin-left: 20px;";
                        microsoft["ol"] =
                            "margin-top: 10px; margin-left: 20px;";
                        microsoft["li"] =
                            "margin-top: 10px; color: #000000;";
                        microsoft["font.value"] =
                            "color: darkblue; font: bold;";
                        microsoft["font.key"] =
                            "color: darkgreen; font: bold;";
                        microsoft[".heading1"] =
                            "color: white; font-family: Tahoma; font-size: 26px; font-weight: normal; background-color: #003366; margin-top: 0px; margin-bottom: 0px; margin-left: -30px; padding-top: 10px; padding-bottom: 3px; padding-left: 15px; width: 105%;";
                        microsoft[".button"] =
                            "background-color: #dcdcdc; font-family: Tahoma; font-size: 1em; border-top: #cccccc 1px solid; border-bottom: #666666 1px solid; border-left: #cccccc 1px solid; border-right: #666666 1px solid;";
                        microsoft[".header"] =
                            "color: #000000; background: #dcdcdc; font-family: Tahoma; font-size: .9em; font-weight: normal; border-bottom: 1px solid #dcdcdc; padding-top: 2px; padding-bottom: 2px;";
                        microsoft[".text"] =
                            "color: #000000; font-family: Tahoma; font-weight: normal; font-size: .9em; margin-top: 8px; margin-bottom: 0px; margin-left: 32px;";
                        microsoft[".reqtext"] =
                            "color: #000000; font-family: Tahoma; font-weight: bold; font-size: .9em; margin-top: 8px; margin-bottom: 0px; margin-left: 32px;";
                        microsoft[".input"] =
                            "font-family: Tahoma; font-size: 1em;";
                        microsoft[".intro"] =
                            "margin-left: -15px;";
                    }
                }
                return microsoft;
            }
        }

        /// <summary>
        /// Writes a complete style element, one rule per line, e.g. "\tbody { color: #000000; }"
        /// with a tab in front.
        /// </summary>
        public void Write(TextWriter textWriter)
        {
            textWriter.WriteLine("<style type=\"text/css\">");
            // Rules appear in dictionary enumeration order, which is not guaranteed to match the
            // order they were added, so later rules should not rely on overriding earlier ones.
            foreach (var item in styleClasses)
            {
                // Braces are doubled because they are literal in a format string.
                textWriter.WriteLine("\t{0} {{ {1} }}", item.Key, item.Value);
            }
            textWriter.WriteLine("</style>");
        }
    }
}

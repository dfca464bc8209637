/*
 * Loads a theme file and produces recolored screenshots and template XML from it. LoadFromXml
 * deserializes a Theme from disk, disposes the old bitmaps and replaces the templates, colors and
 * screenshots. The color list is shared state. Screenshots and GetTemplate each build a mapping
 * from every color with a null Status whose NewColor differs from OriginalColor, so color edits
 * show up on the next call. Templates stay in memory, so they can be recolored without reading the
 * file again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.ConfigurationClient;

using SoldeNex.Server;
using Ninject.Core;
using Ninject.Framework.WinForms;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    /// <summary>
    /// Presents the logic about loading themes
    /// </summary>
    public class ThemeLoaderPresenter : PresenterBase<IThemeLoaderView>, IThemeLoaderPresenter
    {
        #region Logic properties

        /// <summary>
        /// Gets the name of the theme.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Readonly list with colors
        /// </summary>
        public IList<IThemeColor> ThemeColors
        {
            // Returns the live list rather than a copy, so changes made through it affect the next
            // recoloring.
            get { return this.themeColors;  }
        }
        #endregion

        #region Injectable properties

        [Inject]
        public IBitmapManipulator BitmapManipulator { get; set; }
        #endregion

        #region Public methods

        /// <summary>
        /// Gets all screenshots, adapted to the new colors.
        /// </summary>
        public IEnumerable<Bitmap> Screenshots
        {
            get
            {
                // Keys are the original colors with alpha removed by the 24-bit mask, so
                // 0xFF336699 becomes 0x336699. NewColor is stored unmasked, and a later duplicate
                // key overwrites an earlier one.
                var colorMapping = new Dictionary<int, int>();
                foreach (IThemeColor color in this.themeColors.Where(c => c.Status == null && c.NewColor != c.OriginalColor))
                {
                    colorMapping[color.OriginalColor & 0xffffff] = color.NewColor;
                }
                // The iterator is deferred: the mapping is built and the screenshots are processed
                // only when enumeration starts, and again on every enumeration.
                foreach (Bitmap screenshot in this.screenshots)
                {
                    Bitmap result = this.BitmapManipulator.ChangeColors(screenshot, colorMapping);
                    yield return result;
                }
            }
        }

        /// <summary>
        /// Gets the specified template XML, adapted to the new colors.
        /// </summary>
        public string GetTemplate(TemplateType templateType)
        {
            string xml;
            // Returns null for a template type the loaded theme does not contain.
            if (this.templates.TryGetValue(templateType, out xml))
            {
                // A flat list of alternating old and new values in uppercase "#RRGGBB" form. For
                // example, 0x336699 becomes "#336699" and 0xabc becomes "#000ABC".
                List<string> colorMapping = new List<string>();
                foreach (IThemeColor color in this.themeColors.Where(c => c.Status == null && c.NewColor != c.OriginalColor))
                {
                    string oldColor = String.Format(CultureInfo.InvariantCulture, "#{0:X06}", color.OriginalColor & 0xffffff);
                    string newColor = String.Format(CultureInfo.InvariantCulture, "#{0:X06}", color.NewColor & 0xffffff);
                    colorMapping.Add(oldColor);
                    colorMapping.Add(newColor);
                }
                // When no color changed, the stored XML is returned without any replacement.
                if (colorMapping.Count > 0)
                {
                    xml = StringHelper.ReplaceMultiple(xml, colorMapping.ToArray());
                }
                return xml;
            }
            return null;
        }

        /// <summary>
        /// Loads a theme from an XML file.
        /// </summary>
        /// <returns>True if successful</returns>
        public bool LoadFromXml(string fileName)
        {
            // File and deserialization errors are thrown before any state is cleared, so a failed
            // load leaves the previous theme in place.
            var serializer = new XmlSerializer(typeof(Theme));
            Theme theme;
            using (var stream = File.OpenRead(fileName))
            {
                theme = (Theme)serializer.Deserialize(stream);
            }
            this.templates.Clear();
            this.themeColors.Clear();
            // The old bitmaps are disposed before the list drops them.
            this.screenshots.ForEach(b => b.Dispose());
            this.screenshots.Clear();

            this.Name = theme.Name;
            foreach (ThemeColor color in theme.Colors)
            {
                this.themeColors.Add(color);
            }
            foreach (ThemeTemplate template in theme.Templates)
            {
                this.templates[template.Type] = template.Xml;
            }
            // Each image is copied into a new Bitmap while its stream is still open, because an
            // Image from Image.FromStream needs its stream for its lifetime.
            foreach (var bytes in theme.Screenshots)
            {
                using (var stream = new MemoryStream(bytes))
                using (var image = Image.FromStream(stream))
                {
                    this.screenshots.Add(new Bitmap(image));
                }                
            }
            // The method only ever returns true, and failures surface as exceptions.
            return true;
        }
        #endregion

        #region Private state

        // Store the templates in the presenter, because user could possibly switch theme templates without saving to XML
        private readonly Dictionary<TemplateType, string> templates = new Dictionary<TemplateType, string>();
        // The list of original and new colors
        private readonly List<IThemeColor> themeColors = new List<IThemeColor>();
        // The list of screenshots
        private readonly List<Bitmap> screenshots = new List<Bitmap>();
        #endregion
    }
}

/*
 * Builds a theme from template XML, the colors found in it and screenshots, and saves it to or
 * merges it from an XML file. AddTemplate stores one XML string per template type, replacing any
 * earlier one. DetectThemeColors scans those strings for "#RRGGBB" colors and appends them to
 * ThemeColors. SaveToXml serializes the name, colors, templates and screenshots as a Theme.
 * MergeFromXml loads such a file, takes its name, colors and screenshots, and keeps current colors
 * the file does not cover.
 */
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services.ConfigurationClient;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public class ThemeCreatorPresenter: PresenterBase<IThemeCreatorView>, IThemeCreatorPresenter
    {
        private readonly Dictionary<TemplateType, string> templates = new Dictionary<TemplateType, string>();
        private readonly List<IThemeColor> themeColors = new List<IThemeColor>();
        private readonly List<Bitmap> screenshots = new List<Bitmap>();

        public string Name { get; set; }

        public IList<IThemeColor> ThemeColors
        {
            get { return this.themeColors; }
        }

        public IList<Bitmap> Screenshots
        {
            get { return this.screenshots; }
        }

        public void AddTemplate(TemplateType templateType, string templateXml)
        {
            this.templates[templateType] = templateXml;
        }

        public void DetectThemeColors()
        {
            Dictionary<int, int> colorsFound = new Dictionary<int, int>();
            foreach (string templateXml in this.templates.Values)
            {
                int startIndex = 0;
                // The scan stops when IndexOf finds no more '#' or the index has moved past the
                // end of the text.
                while (startIndex < templateXml.Length && (startIndex = templateXml.IndexOf('#', startIndex)) >= 0)
                {
                    // Requires six characters after the '#'. For example "#1A2B3C" parses to
                    // 0x1A2B3C (1715004), while a '#' near the end of the text is skipped.
                    if (templateXml.Length > startIndex + 6)
                    {
                        string color = templateXml.Substring(startIndex + 1, 6);

                        int value;
                        if (int.TryParse(color, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out value)
                            && value >= 0 && value <= 0xFFFFFF)
                        {
                            int number;
                            // Counts how often each color occurs; the count is only used to keep
                            // colors seen at least once.
                            colorsFound[value] = (colorsFound.TryGetValue(value, out number)) ? number + 1 : 1;
                        }
                    }
                    // Advances seven characters whether or not a color was parsed, so text right
                    // after a short or non-hex "#..." sequence is not scanned for a '#'.
                    startIndex += 7;
                }
            }
            foreach (KeyValuePair<int, int> keyValuePair in colorsFound)
            {
                if (keyValuePair.Value >= 1)
                {
                    // Each distinct color is appended once, with the new color equal to the
                    // original. The list is not cleared first, so repeated calls append again.
                    this.themeColors.Add(new ThemeColor { OriginalColor = keyValuePair.Key, NewColor = keyValuePair.Key });
                }
            }
        }


        public void SaveToXml(string fileName)
        {
            var serializer = new XmlSerializer(typeof(Theme));
            var converter = TypeDescriptor.GetConverter(typeof(Bitmap));
            var theme = new Theme { Name = this.Name };
            // Casts each entry to ThemeColor, so any other IThemeColor implementation in the list
            // throws InvalidCastException.
            foreach (ThemeColor color in this.ThemeColors)
            {
                theme.Colors.Add(color);
            }
            foreach (var template in this.templates)
            {
                theme.Templates.Add(new ThemeTemplate {Type = template.Key, Xml = template.Value});
            }
            foreach (Bitmap screenshot in this.Screenshots)
            {
               // The Bitmap type converter turns each screenshot into encoded image bytes so it
               // can be stored in the XML.
               theme.Screenshots.Add((byte[])converter.ConvertTo(screenshot, typeof(byte[])));
            }
            // File.Create overwrites an existing file of that name.
            using (var file = File.Create(fileName))
            {
                serializer.Serialize(file, theme);
            }
        }

        public void MergeFromXml(string fileName)
        {
            var serializer = new XmlSerializer(typeof(Theme));
            Theme theme;
            using (var file = File.OpenRead(fileName))
            {
                theme = (Theme)serializer.Deserialize(file);
            }
            this.Name = theme.Name;
            // Current colors are copied aside so the file's colors can take precedence over them.
            IThemeColor[] origColors = this.themeColors.ToArray();
            this.themeColors.Clear();

            foreach (ThemeColor color in theme.Colors)
            {
                this.themeColors.Add(color);
            }
            foreach (IThemeColor color in origColors)
            {
                // Forces the alpha byte to 0xFF before comparing. A detected 0x1A2B3C becomes
                // 0xFF1A2B3C, so it is dropped only if a loaded color stores that opaque value as
                // its OriginalColor.
                int opaqueColor = unchecked((int)0xFF000000 | color.OriginalColor);
                if (!this.themeColors.Exists(c => c.OriginalColor == opaqueColor))
                {
                    this.themeColors.Add(color);
                }
            }
            foreach (byte[] screenshot in theme.Screenshots)
            {
                using (MemoryStream stream = new MemoryStream(screenshot))
                using (Image image = Image.FromStream(stream))
                {
                    // Copying into a new Bitmap lets the stream and the decoded image be disposed,
                    // since an image read by Image.FromStream needs its stream for its whole
                    // lifetime.
                    this.screenshots.Add(new Bitmap(image));
                }
            }
        }
    }
}

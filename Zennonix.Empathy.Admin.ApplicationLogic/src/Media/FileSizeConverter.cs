namespace Zennonix.Empathy.Admin.ApplicationLogic.Media
{
    using System.Globalization;

    /// <summary>
    /// Provides file size conversion functionality.
    /// </summary>
    public static class FileSizeConverter
    {
        /// <summary>
        /// Converts the specified file size.
        /// </summary>
        /// <param name="fileSize">Size of the file.</param>
        public static string Convert(long fileSize)
        {
            // Values from 1000 units up move to the next unit, so the number shown stays below
            // 1000. For example, 1,048,576 bytes gives 1024 KB, which shows as "1.0 MB".
            float size = fileSize / 1024f;
            var fileSizeName = "KB";

            if (size >= 1000)
            {
                size = size / 1024;
                fileSizeName = "MB";

                if (size >= 1000)
                {
                    size = size / 1024;
                    fileSizeName = "GB";
                }
            }

            // The decimal separator follows the current UI culture.
            return string.Format(CultureInfo.CurrentUICulture, "{0:F1} {1}", size, fileSizeName);
        }
    }
}

using System;
using System.Globalization;
using System.IO;

namespace WIN_911_Account_Editor.Managers
{
    /// <summary>
    /// The culture that the product keeps for every user in the common application data folder.
    /// </summary>
    public static class CultureManagerProgramData
    {
        /// <summary>
        /// The culture named in TELTATRA\Culture under the common application data folder; when
        /// the file is missing or names no known culture, the current UI culture.
        /// </summary>
        public static CultureInfo GetCultureInfo()
        {
            var cultureFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TELTATRA", "Culture");
            try
            {
                if (File.Exists(cultureFile))
                {
                    return CultureInfo.GetCultureInfo(File.ReadAllText(cultureFile).Trim());
                }
            }
            catch (CultureNotFoundException)
            {
                // Falls back to the current UI culture below.
            }

            return CultureInfo.CurrentUICulture;
        }
    }
}

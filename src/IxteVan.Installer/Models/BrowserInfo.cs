namespace IxteVan.Installer.Models
{
    /// <summary>
    /// One running browser as BrowserDetector reports it.
    /// </summary>
    public class BrowserInfo
    {
        public string Name { get; set; } = "";

        public int WindowCount { get; set; }

        /// <summary>
        /// Root-relative resource path such as /Assets/Icons/chrome.png.
        /// </summary>
        public string IconPath { get; set; } = "";
    }
}

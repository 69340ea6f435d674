namespace Dortetia.Theorie
{
    public static class TheorieSettings
    {
        /// <summary>
        /// Set by the host for browsers that refuse anchors on local files; pages then open at
        /// their top.
        /// </summary>
        public static bool IsBrowserCompatibility { get; set; }
    }
}

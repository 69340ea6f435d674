using System;

namespace Dortetia.Theorie.XmlTemplate
{
    /// <summary>
    /// Virtual links name a chapter number instead of a file; they lead from an overview page to
    /// the overview of an AutoOverview sub-chapter. The form "kapitel:3.1" comes back unchanged
    /// through new Uri(link).ToString().
    /// </summary>
    internal static class AutoOverviewHelper
    {
        private const string VirtualLinkPrefix = "kapitel:";

        public static string GetVirtualLink(string a_kapitelNumber)
        {
            return VirtualLinkPrefix + a_kapitelNumber;
        }

        public static bool IsVirtualLink(string a_link)
        {
            return a_link.StartsWith(VirtualLinkPrefix, StringComparison.OrdinalIgnoreCase);
        }

        public static string GetKapitelnumberOfVirtualLink(string a_link)
        {
            return a_link.Substring(VirtualLinkPrefix.Length);
        }
    }
}

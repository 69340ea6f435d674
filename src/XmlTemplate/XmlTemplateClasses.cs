using FLCommon;
using FLCommon.SelectListUserControl;
using Dortetia.Xml;
using Dortetia.AppLogic;

namespace Dortetia.Theorie.XmlTemplate
{
    /// <summary>
    /// Content description kinds a book can use: definition, keyword list, or structured HTML.
    /// </summary>
    public enum eBuchdefinitionType
    {
        Definition,
        Keywords,
        StructuredHtml,
    }

    internal enum eKapitelType
    {
        /// <summary>
        /// A chapter entry is either a link or an automatically built overview.
        /// </summary>
        Link,
        AutoOverview,
    }
}

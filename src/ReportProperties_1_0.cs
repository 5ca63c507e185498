using System.Collections.Generic;
using System.Xml;

namespace QuabeVex.DevPartner.CustomReports
{
  /// <summary>
  /// The 1.0 properties layout: a Properties root with a Property element per property, carrying
  /// its name and value. Property attributes belong to the 2.0 layout and are not written.
  /// </summary>
  internal static class ReportProperties_1_0
  {
    internal const string _NAMESPACE = "urn:Pelvevel:DevPartner:CustomReports:ReportProperties:1.0";

    internal static void _CreateHelper(IReportProperties p, XmlDocument doc)
    {
      // The element and attribute names are those of the 2.0 layout, so its reader serves.
      ReportProperties._CreateHelper(p, doc);
    }

    internal static XmlDocument _CreateXmlDocument(IReportProperties p)
    {
      return ReportProperties._CreateXmlDocument(p, _NAMESPACE,
        new Dictionary<string, List<string>>());
    }
  }
}

using System.Xml;

namespace QuabeVex.DevPartner.CustomReports
{
  /// <summary>
  /// Provides implementation of IReportMetadata for the format older than 1.1. It keeps the rules
  /// of 1.1: the 1.0 properties layout, and no file description Namespace.
  /// </summary>
  public class ReportMetadata_1_0 : ReportMetadata_1_1
  {
    /// <summary>
    /// Factory method for creating IReportMetadata objects.
    /// </summary>
    public new static IReportMetadata Create(string url)
    {
      try
      {
        XmlDocument doc = new XmlDocument();
        doc.Load(url);

        XmlNode node = FetchNode(doc, "//meta:Config", _NAMESPACE);
        if (node == null) return null;

        return new ReportMetadata_1_0(node);
      }
      catch
      {
        return null;
      }
    }

    protected override XmlNamespaceManager Namespace
    {
      get { return _NAMESPACE; }
    }
    protected ReportMetadata_1_0(XmlNode node)
      : base(node)
    {
    }

    /// <summary>
    /// The 1.0 metadata namespace is what Create uses to recognise this format.
    /// </summary>
    static XmlNamespaceManager _NAMESPACE
      = _CreateNS("meta", "urn:Pelvevel:DevPartner:CustomReports:ReportMetadata:1.0");
  }
}

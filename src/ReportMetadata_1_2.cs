/*
 * Reads metadata in the 1.2 schema, using the 2.0 reader's logic under the 1.2 namespace and a
 * fixed properties namespace.
 */
using System.Xml;

namespace QuabeVex.DevPartner.CustomReports
{
  /// <summary>
  /// Provides implementation of IReportMetadata.
  /// </summary>
  public class ReportMetadata_1_2 : ReportMetadata_Impl
  {
    public override string PropertiesNamespace
    {
      get
      {
        return "urn:Pelvevel:DevPartner:CustomReports:ReportProperties:1.0";
      }
    }
    /// <summary>
    /// Factory method for creating IReportMetadata objects.
    /// </summary>
    public new static IReportMetadata Create(string url)
    {
      // Returns null on any load error or when no Config element exists in the 1.2 namespace, so
      // ReportMetadata.Create moves on to the next schema.
      try
      {
        XmlDocument doc = new XmlDocument();
        doc.Load(url);

        XmlNode node = FetchNode(doc, "//meta:Config", _NAMESPACE);
        if (node == null) return null;

        return new ReportMetadata_1_2(node);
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
    protected ReportMetadata_1_2(XmlNode node)
      : base(node)
    {
    }

    static XmlNamespaceManager _NAMESPACE
      = _CreateNS("meta", "urn:Pelvevel:DevPartner:CustomReports:ReportMetadata:1.2");
  }
}

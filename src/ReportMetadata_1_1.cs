/*
 * Reads metadata in the 1.1 schema. It reuses the 2.0 reader's logic but queries under its own
 * namespace, returns a fixed properties namespace and uses file descriptions that report no
 * namespace.
 */
using System.Xml;

namespace QuabeVex.DevPartner.CustomReports
{
  /// <summary>
  /// Provides implementation of IReportMetadata.
  /// </summary>
  public class ReportMetadata_1_1 : ReportMetadata_Impl
  {
    public override string PropertiesNamespace
    {
      get
      {
        // Fixed, unlike the 2.0 reader, which reads a propertiesNamespace attribute from the
        // Config element.
        return "urn:Pelvevel:DevPartner:CustomReports:ReportProperties:1.0";
      }
    }
    public override IReportMetadataFileDescription FileDescription
    {
      get
      {
        return new _FileDescription_1_1(
          FetchNode("meta:FileDescription"), this);
      }
    }
    /// <summary>
    /// Factory method for creating IReportMetadata objects.
    /// </summary>
    public new static IReportMetadata Create(string url)
    {
      // Any load or parse error, or a file with no Config element in the 1.1 namespace, gives null
      // so that ReportMetadata.Create tries the next schema.
      try
      {
        XmlDocument doc = new XmlDocument();
        doc.Load(url);

        XmlNode node = FetchNode(doc, "//meta:Config", _NAMESPACE);
        if (node == null) return null;

        return new ReportMetadata_1_1(node);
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
    protected ReportMetadata_1_1(XmlNode node)
      : base(node)
    {
    }

    /// <summary>
    /// Binds "meta" to the 1.1 URI; inherited queries and nested objects use it through the
    /// overridden Namespace.
    /// </summary>
    static XmlNamespaceManager _NAMESPACE
      = _CreateNS("meta", "urn:Pelvevel:DevPartner:CustomReports:ReportMetadata:1.1");

    protected class _FileDescription_1_1 : _FileDescription_Impl
    {
      public _FileDescription_1_1(XmlNode node, ReportMetadata meta)
        : base(node, meta)
      {
      }
      public override string Namespace
      {
        get
        {
          return null;
        }
      }
    }
  }
}

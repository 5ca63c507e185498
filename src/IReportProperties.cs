using System;
using System.Collections.Generic;
using System.Xml;

namespace QuabeVex.DevPartner.CustomReports
{
  /// <summary>
  /// The report properties: a name to value dictionary, with a list of attributes per name.
  /// </summary>
  public interface IReportProperties : IDictionary<string, string>, ICloneable
  {
    void AddAttribute(string name, string attribute);

    bool ContainsAttribute(string name, string attribute);

    void RemoveAttribute(string name, string attribute);

    IEnumerable<KeyValuePair<string, IList<string>>> Attributes { get; }

    void AddProperties(IReportProperties properties);

    XmlDocument ToXmlDocument();

    XmlDocument ToXmlDocument(string namespaceUri);
  }
}

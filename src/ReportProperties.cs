/*
 * Holds report properties as a dictionary from names to string values, plus a separate list of
 * string attributes per name, such as the "file" tag that Render checks. It converts both to and
 * from a flat XML document. Create(XmlDocument) picks the reader by the root element's namespace,
 * and ToXmlDocument picks the writer by the requested namespace, falling back to 2.0 otherwise.
 * Because attributes live outside the dictionary, Clear, Clone and AddProperties reset or copy
 * them explicitly. Attributes can be recorded for a name with no value, but the writer emits
 * attributes only for names that have one.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace QuabeVex.DevPartner.CustomReports
{
  /// <summary>
  /// Provides implementation of IReportProperties.
  /// </summary>
  public class ReportProperties : Dictionary<string, string>, IReportProperties
  {
    // ------------------------IReportProperties-----------------------------
    /// <exception cref="ArgumentNullException">
    /// Thrown if name is null.
    /// </exception>
    public void AddAttribute(string name, string attribute)
    {
      // Duplicates are ignored, so adding "file" twice to the same name keeps a single entry.
      if (!_attributes.ContainsKey(name))
        _attributes[name] = new List<string>();

      IList<string> attrs = _attributes[name];
      if (!attrs.Contains(attribute))
        attrs.Add(attribute);
    }

    /// <exception cref="ArgumentNullException">
    /// Thrown if name is null.
    /// </exception>
    public bool ContainsAttribute(string name, string attribute)
    {
      if (!_attributes.ContainsKey(name))
        return false;

      return _attributes[name].Contains(attribute);
    }

    /// <exception cref="ArgumentNullException">
    /// Thrown if name is null.
    /// </exception>
    public void RemoveAttribute(string name, string attribute)
    {
      if (!_attributes.ContainsKey(name))
        return;

      _attributes[name].Remove(attribute);
    }

    /// <summary>
    /// Returns the internal dictionary itself, so the lists seen through it are live.
    /// </summary>
    public IEnumerable<KeyValuePair<string, IList<string>>> Attributes
    {
      get
      {
        return _attributes;
      }
    }

    /// <summary>
    /// Values for existing keys are overwritten and attributes are merged: merging a=1 with "file"
    /// into a=0 with "dir" leaves a=1 with "dir" and "file".
    /// </summary>
    public void AddProperties(IReportProperties properties)
    {
      foreach (KeyValuePair<string, string> kv in properties)
        base[kv.Key] = kv.Value;

      foreach (KeyValuePair<string, IList<string>> kv in properties.Attributes)
        foreach (string attr in kv.Value)
          AddAttribute(kv.Key, attr);
    }

    /// <exception cref="XmlException">
    /// This function may throw XmlException.
    /// </exception>
    public XmlDocument ToXmlDocument()
    {
      return _CreateXmlDocument(this);
    }

    /// <exception cref="XmlException">
    /// This function may throw XmlException.
    /// </exception>
    public XmlDocument ToXmlDocument(string namespaceUri)
    {
      // A null or unrecognised namespace matches no case and gets the 2.0 layout.
      switch (namespaceUri)
      {
        case _NAMESPACE:
          return _CreateXmlDocument(this);
        case ReportProperties_1_0._NAMESPACE:
          return ReportProperties_1_0._CreateXmlDocument(this);
      }
      return _CreateXmlDocument(this);
    }
    // -------------------------IDictionary----------------------------------

    public new void Clear()
    {
      // Hides Dictionary.Clear so the attributes are emptied too; a call made through a
      // Dictionary<string, string> reference runs only the base method.
      base.Clear();
      _attributes.Clear();
    }

    // ------------------------ICloneable------------------------------------
    public object Clone()
    {
      // The copy gets its own dictionary and its own attribute lists, so edits to it do not reach
      // the source.
      return new ReportProperties(this);
    }

    // ------------------------static methods--------------------------------
    public static IReportProperties Create()
    {
      return new ReportProperties();
    }

    /// <exception cref="XmlException">
    /// This function may throw XmlException.
    /// </exception>
    public static IReportProperties Create(XmlDocument doc)
    {
      IReportProperties p = Create();
      // Unrecognised namespaces use the 2.0 reader, which matches local names only, so any
      // namespace is accepted if the element names fit.
      switch (doc.DocumentElement.NamespaceURI)
      {
        case _NAMESPACE:
          _CreateHelper(p, doc);
          break;
        case ReportProperties_1_0._NAMESPACE:
          ReportProperties_1_0._CreateHelper(p, doc);
          break;
        default:
          _CreateHelper(p, doc);
          break;
      }
      return p;
    }

    // ------------------------private fields--------------------------------
    internal const string _PREFIX = "report";
    internal const string _NAMESPACE = "urn:DevPartner:CustomReports:ReportProperties:2.0";
    IDictionary<string, IList<string>> _attributes =
      new Dictionary<string, IList<string>>();

    // ------------------------private methods-------------------------------
    ReportProperties()
    {
    }

    /// <summary>
    /// Values are copied by the dictionary constructor, and attributes go through AddAttribute,
    /// which gives each name a new list.
    /// </summary>
    ReportProperties(IReportProperties p)
      : base(p)
    {
      foreach (KeyValuePair<string, IList<string>> kv in p.Attributes)
        foreach (string attr in kv.Value)
          AddAttribute(kv.Key, attr);
    }

    /// <summary>
    /// Reads only direct Property children of a root whose local name is Properties, so any prefix
    /// or namespace is accepted. Entries without name or value are skipped, a repeated name keeps
    /// the last value while its attributes add up, and attributes=" file | dir" adds "file" and
    /// "dir".
    /// </summary>
    internal static void _CreateHelper(IReportProperties p, XmlDocument doc)
    {
      if (doc.DocumentElement.LocalName != "Properties")
        return;

      foreach (XmlNode node in doc.DocumentElement.ChildNodes)
      {
        if (node.LocalName != "Property")
          continue;

        XmlAttributeCollection attrs = node.Attributes;
        if (attrs["name"] != null && attrs["value"] != null)
        {
          p[attrs["name"].Value] =
            attrs["value"].Value;

          if (attrs["attributes"] != null)
          {
            string[] attributes = attrs["attributes"].Value.Split('|');
            foreach (string attr in attributes)
              p.AddAttribute(attrs["name"].Value, attr.Trim());
          }
        }
      }
    }

    internal static XmlDocument _CreateXmlDocument(IReportProperties p)
    {
      return _CreateXmlDocument(p, _NAMESPACE, _CloneAttributes(p));
    }

    internal static XmlDocument _CreateXmlDocument(IReportProperties p, string ns,
      IDictionary<string, List<string>> clone)
    {
      XmlDocument doc = new XmlDocument();
      doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));
      // The elements carry the report prefix in the chosen namespace, while name, value and
      // attributes stay unqualified, as _CreateHelper reads them back.
      XmlElement props = doc.CreateElement(_PREFIX, "Properties", ns);
      doc.AppendChild(props);

      foreach (KeyValuePair<string, string> kv in p)
      {
        XmlElement prop = doc.CreateElement(_PREFIX, "Property", ns);
        props.AppendChild(prop);

        XmlAttribute attr = doc.CreateAttribute("name");
        attr.Value = kv.Key;
        prop.Attributes.Append(attr);

        attr = doc.CreateAttribute("value");
        attr.Value = kv.Value;
        prop.Attributes.Append(attr);

        // A list left empty by RemoveAttribute writes no attributes, as reading "" back would add
        // one empty attribute.
        if (clone.ContainsKey(kv.Key) && clone[kv.Key].Count > 0)
        {
          List<string> attrs = clone[kv.Key];

          attr = doc.CreateAttribute("attributes");
          // Joined with '|' to match the reader's split, so the attributes file and dir are
          // written as "file|dir".
          attr.Value = string.Join("|", attrs.ToArray());
          prop.Attributes.Append(attr);
        }
      }

      return doc;
    }

    internal static Dictionary<string, List<string>> _CloneAttributes(IReportProperties p)
    {
      // The writer takes concrete List<string> values, so each IList is copied into a new list.
      Dictionary<string, List<string>> clone = new Dictionary<string, List<string>>();
      foreach (KeyValuePair<string, IList<string>> kv in p.Attributes)
        clone[kv.Key] = new List<string>(kv.Value);
      return clone;
    }
  }
}

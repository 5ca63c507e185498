/*
 * Reads report metadata from the Config element of a template in the 2.0 namespace and is the base
 * for the 1.x readers. Each value is queried from the stored node on access through the inherited
 * FetchNode helpers, so language choice follows the current UI culture at that moment. Nested
 * property and file-description objects keep a reference to the reader, so a subclass's namespace
 * applies to their queries too. A reader with a null node, made by the parameterless Create,
 * answers every query with its default.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace QuabeVex.DevPartner.CustomReports
{
  /// <summary>
  /// Provides implementation of IReportMetadata.
  /// </summary>
  public class ReportMetadata_Impl : ReportMetadata, IReportMetadata
  {
    #region Nested class.

    protected class _Property_Impl : IReportMetadataProperty
    {
      // Instance fields
      protected XmlNode _node;
      protected ReportMetadata _meta;

      public virtual string Name
      {
        get
        {
          XmlAttribute attr = _node.Attributes["name"];
          if (attr != null)
            return attr.Value;
          else
            return null;
        }
      }

      public virtual string Label
      {
        get
        {
          // Falls back to the name attribute, so a property without a Label element still has text
          // to show.
          XmlNode node = _meta.FetchNode(_node, "meta:Label");
          if (node != null)
            return Collapse(node.InnerText);
          else
            return Name;
        }
      }

      public virtual bool Required
      {
        get
        {
          XmlAttribute attr = _node.Attributes["required"];
          // Convert.ToBoolean accepts "true" or "false" in any case with surrounding whitespace; a
          // value such as "1" throws FormatException.
          return attr != null && Convert.ToBoolean(attr.Value);
        }
      }

      public virtual string Type
      {
        get
        {
          XmlAttribute attr = _node.Attributes["type"];
          return attr != null ? attr.Value : "string";
        }
      }

      public virtual string Default
      {
        get
        {
          // Whitespace is collapsed first, and then %NAME% references are expanded, so
          // "%TEMP%\out" becomes the temp path followed by \out; a missing Default element gives
          // "" rather than null.
          XmlNode node = _meta.FetchNode(_node, "meta:Default");
          if (node != null)
            return Environment.ExpandEnvironmentVariables(
              Collapse(node.InnerText));
          else
            return "";
        }
      }

      public virtual IReportMetadataFileDescription FileDescription
      {
        get
        {
          XmlNode node =
            _meta.FetchNode(_node, "meta:FileDescription");
          // Always returns an object; with no FileDescription element its members return null.
          return new _FileDescription_Impl(node, _meta);
        }
      }

      public _Property_Impl(XmlNode node, ReportMetadata meta)
      {
        _node = node;
        _meta = meta;
      }
    }

    protected class _PropertyEnumerator_Impl : IReportMetadataPropertyEnumerator
    {
      // Instance fields
      protected ReportMetadata _meta;

      /// <summary>
      /// The node is queried again on every enumeration and new wrappers are built, so the
      /// enumerator can be used more than once.
      /// </summary>
      public virtual IEnumerator<IReportMetadataProperty> GetEnumerator()
      {
        // Metadata created without a node has no list, and so no properties.
        XmlNodeList nodes = _meta.FetchNodeList("meta:Property");
        if (nodes == null)
          yield break;
        foreach (XmlNode n in nodes)
          yield return new _Property_Impl(n, _meta);
      }

      public _PropertyEnumerator_Impl(ReportMetadata meta)
      {
        _meta = meta;
      }
    }

    protected class _FileDescription_Impl : IReportMetadataFileDescription
    {
      // Instance fields
      protected XmlNode _node;
      protected ReportMetadata _meta;

      public virtual string Extension
      {
        get
        {
          if (_node == null)
            return null;

          XmlAttribute attr = _node.Attributes["extension"];
          if (attr != null)
            return attr.Value;

          return null;
        }
      }

      /// <summary>
      /// Builds a file-dialog filter: Label "XML files" with filter "*.xml" gives "XML files
      /// (*.xml)|*.xml", no label gives "*.xml", and no filter attribute gives null whatever the
      /// label.
      /// </summary>
      public virtual string Filter
      {
        get
        {
          if (_node == null)
            return null;

          string label = _FilterLabel;
          string pattern = _FilterPattern;

          if (pattern == null)
            return null;
          else if (label == null || label.Length == 0)
            return pattern;
          else
            return string.Format("{0} ({1})|{1}", label, pattern);
        }
      }

      public virtual string AdditionalFiles
      {
        get
        {
          if (_node == null)
            return null;
          XmlAttribute attr = _node.Attributes["additionalFiles"];
          if (attr != null)
            return attr.Value;

          return null;
        }
      }

      public virtual string Namespace
      {
        get
        {
          if (_node == null)
            return null;

          XmlAttribute attr = _node.Attributes["namespace"];
          if (attr != null)
            return attr.Value;

          return null;
        }
      }

      public _FileDescription_Impl(XmlNode node, ReportMetadata meta)
      {
        _node = node;
        _meta = meta;
      }

      protected virtual string _FilterLabel
      {
        get
        {
          XmlNode node = _meta.FetchNode(_node, "meta:Label");
          if (node != null)
            return Collapse(node.InnerText);
          else
            return null;
        }
      }

      /// <summary>
      /// Reads attributes without a null check; it runs only after Filter has checked _node.
      /// </summary>
      protected virtual string _FilterPattern
      {
        get
        {
          XmlAttribute attr = _node.Attributes["filter"];
          if (attr != null)
            return attr.Value;
          else
            return null;
        }
      }
    }
    #endregion

    #region public property

    public virtual string Title
    {
      get
      {
        XmlNode node = FetchNode("meta:Title");
        if (node != null)
          return Collapse(node.InnerText);
        return null;
      }
    }

    public virtual string Description
    {
      get
      {
        XmlNode node = FetchNode("meta:Description");
        if (node != null) return Collapse(node.InnerText);
        return null;
      }
    }

    /// <summary>
    /// A missing attribute gives the 2.0 properties namespace, the same string ReportProperties
    /// treats as its own layout.
    /// </summary>
    public virtual string PropertiesNamespace
    {
      get
      {
        XmlAttribute attr = _node != null ? _node.Attributes["propertiesNamespace"] : null;
        if (attr != null)
          return attr.Value;
        return "urn:DevPartner:CustomReports:ReportProperties:2.0";
      }
    }

    /// <summary>
    /// Returns a new enumerator that holds the reader, not a list, so later enumeration queries the
    /// node again.
    /// </summary>
    public virtual IReportMetadataPropertyEnumerator Properties
    {
      get
      {
        return new _PropertyEnumerator_Impl(this);
      }
    }

    public virtual IReportMetadataFileDescription FileDescription
    {
      get
      {
        return new _FileDescription_Impl(
          FetchNode("meta:FileDescription"), this);
      }
    }
    #endregion

    #region public method

    /// <summary>
    /// Factory method for creating IReportMetadata objects.
    /// </summary>
    public new static IReportMetadata Create(string url)
    {
      // //meta:Config matches a Config element anywhere in the file; with several, FetchNode's
      // language rule decides which is kept.
      try
      {
        XmlDocument doc = new XmlDocument();
        doc.Load(url);

        XmlNode node = FetchNode(doc, "//meta:Config", _NAMESPACE);
        if (node == null)
          return null;

        return new ReportMetadata_Impl(node);
      }
      catch
      {
        return null;
      }
    }
    #endregion

    #region internal  method
    /// <summary>
    /// The empty reader returned when no schema matches.
    /// </summary>
    internal static IReportMetadata Create()
    {
      return new ReportMetadata_Impl(null);
    }

    #endregion

    #region protected class constructor
    protected override XmlNamespaceManager Namespace
    {
      get { return _NAMESPACE; }
    }

    protected ReportMetadata_Impl(XmlNode node)
    {
      _node = node;
    }

    /// <summary>
    /// Shared by all 2.0 readers; each 1.x reader declares its own manager.
    /// </summary>
    static XmlNamespaceManager _NAMESPACE
      = _CreateNS("meta", "urn:DevPartner:CustomReports:ReportMetadata:2.0");
    #endregion
  }
}

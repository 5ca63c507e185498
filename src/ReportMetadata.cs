/*
 * Provides the base for the report metadata readers and the factory that chooses one. Create tries
 * each supported metadata schema in turn on the same template file. The helpers let every reader
 * query its stored node with its own "meta" prefix binding and pick among language variants of an
 * element.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;

namespace QuabeVex.DevPartner.CustomReports
{
  /// <summary>
  /// This class provides helper functions to implement IReportMetadata.
  /// </summary>
  public abstract class ReportMetadata
  {
    protected XmlNode _node;

    protected abstract XmlNamespaceManager Namespace { get; }

    /// <summary>
    /// Factory method for creating IReportMetadata objects.
    /// </summary>
    public static IReportMetadata Create(string url)
    {
      IReportMetadata r = null;

      // Tries the 2.0 reader, then 1.2, 1.1 and 1.0, and the first to return a reader wins. If
      // none does, an empty reader with default values is returned, so the result is never null.
      r = ReportMetadata_Impl.Create(url);
      if (r != null)
        return r;

      r = ReportMetadata_1_2.Create(url);
      if (r != null)
        return r;

      r = ReportMetadata_1_1.Create(url);
      if (r != null)
        return r;

      r = ReportMetadata_1_0.Create(url);
      if (r != null)
        return r;

      return ReportMetadata_Impl.Create();
    }

    #region Helpers for IReportMetadata implementations.

    internal XmlNode FetchNode(string xpath)
    {
      return FetchNode(_node, xpath, Namespace);
    }

    internal XmlNode FetchNode(XmlNode node, string xpath)
    {
      return FetchNode(node, xpath, Namespace);
    }

    /// <summary>
    /// Picks one node by xml:lang. A value starting with the current UI language's two-letter code,
    /// in any case, returns at once. Otherwise the last node that is English or unmarked wins.
    /// Example: with UI language "de" and Labels en, de-AT, fr, the de-AT one is returned. With
    /// "ja" and Labels en then unmarked, the unmarked one is returned. Null means no match.
    /// </summary>
    internal static XmlNode FetchNode(XmlNode node, string xpath, XmlNamespaceManager nsmgr)
    {
      if (node == null)
        return null;

      XmlNodeList nodes = node.SelectNodes(xpath, nsmgr);
      if (nodes == null)
        return null;

      XmlNode found = null;
      string lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
      StringComparison comp = StringComparison.InvariantCultureIgnoreCase;

      foreach (XmlNode n in nodes)
      {
        XmlAttribute attr = n.Attributes["xml:lang"];
        if (attr == null)
        {
          found = n;
        }
        else
        {
          if (attr.Value.StartsWith(lang, comp))
            return n;
          if (attr.Value.StartsWith("en", comp))
            found = n;
        }
      }
      return found;
    }

    internal XmlNodeList FetchNodeList(string xpath)
    {
      return FetchNodeList(_node, xpath);
    }

    internal XmlNodeList FetchNodeList(XmlNode node, string xpath)
    {
      if (node != null)
        return node.SelectNodes(xpath, Namespace);
      else
        return null;
    }
    #endregion

    #region Helpers for string formatting.
    /// <summary>
    /// Replaces every run of whitespace, newlines included, with one space and trims the ends, so "
    /// a\n   b " becomes "a b".
    /// </summary>
    internal static string Collapse(string text)
    {
      if (text == null)
        return null;

      return _COLLAPSE_RE.Replace(text, " ").Trim();
    }
    #endregion

    #region Helpers for xml stuff.

    protected static XmlNamespaceManager _CreateNS(string prefix, string uri)
    {
      XmlNamespaceManager mgr = new XmlNamespaceManager(new NameTable());
      mgr.AddNamespace(prefix, uri);
      return mgr;
    }

    static Regex _COLLAPSE_RE = new Regex(@"\s+");

    #endregion
  }
}

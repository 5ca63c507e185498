/*
 * Tests ReportMetadata.Create on temporary templates whose root holds one or more Config elements,
 * each in a versioned metadata namespace. The tests check the fields read from a 2.0 Config and
 * the defaults of a bare Property. They also check which version wins when several are present,
 * what an unreadable file gives, and how texts are chosen by the UI language.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xunit;

namespace QuabeVex.DevPartner.CustomReports.Tests
{
  public class ReportMetadataTests
  {
    TempFiles _files = new TempFiles();

    /// <summary>
    /// Wrapping the configs in a single root lets one template carry several Config elements of
    /// different versions.
    /// </summary>
    IReportMetadata _Create(string configs)
    {
      return ReportMetadata.Create(_files.Write("t.xsl", "<root>" + configs + "</root>"));
    }

    /// <summary>
    /// Builds the Config element for a version: "2.0" gets its own namespace, and any other version
    /// is appended to the older prefix, so "1.1" gives ...ReportMetadata:1.1. Each Config declares
    /// propertiesNamespace 'urn:p'.
    /// </summary>
    static string _Config(string version, string content)
    {
      string ns = version == "2.0" ? "urn:DevPartner:CustomReports:ReportMetadata:2.0"
        : "urn:Pelvevel:DevPartner:CustomReports:ReportMetadata:" + version;
      return "<Config xmlns='" + ns + "' propertiesNamespace='urn:p'>" + content + "</Config>";
    }

    [Fact]
    public void Create_Reads2_0Metadata()
    {
      // The Default below names this variable, so the test expects it expanded:
      // %CUSTOM_REPORTS_TEST_DIR%/in.xml becomes /data/in.xml.
      Environment.SetEnvironmentVariable("CUSTOM_REPORTS_TEST_DIR", "/data");
      IReportMetadata meta = _Create(_Config("2.0", "<Title> Sales\n report </Title>"
        + "<Description>By month</Description>"
        + "<FileDescription extension='html' filter='*.html' additionalFiles='a.css'"
        + " namespace='urn:out'><Label>Web page</Label></FileDescription>"
        + "<Property name='input' required='true' type='file'><Label>Input</Label>"
        + "<Default>%CUSTOM_REPORTS_TEST_DIR%/in.xml</Default></Property>"
        + "<Property name='plain'/>"));

      // The title's inner whitespace and newline are expected to collapse to single spaces, and
      // its ends to be trimmed.
      Assert.Equal("Sales report", meta.Title);
      Assert.Equal("By month", meta.Description);
      Assert.Equal("urn:p", meta.PropertiesNamespace);
      Assert.Equal("html", meta.FileDescription.Extension);
      // The filter joins the label and the pattern: label "Web page" with filter '*.html' gives
      // "Web page (*.html)|*.html".
      Assert.Equal("Web page (*.html)|*.html", meta.FileDescription.Filter);
      Assert.Equal("a.css", meta.FileDescription.AdditionalFiles);
      Assert.Equal("urn:out", meta.FileDescription.Namespace);

      List<IReportMetadataProperty> props = meta.Properties.ToList();
      Assert.Equal(2, props.Count);
      Assert.Equal("input", props[0].Name);
      Assert.Equal("Input", props[0].Label);
      Assert.True(props[0].Required);
      Assert.Equal("file", props[0].Type);
      Assert.Equal("/data/in.xml", props[0].Default);
      // The defaults of a bare Property element.
      Assert.Equal("plain", props[1].Label);
      Assert.False(props[1].Required);
      Assert.Equal("string", props[1].Type);
      Assert.Equal("", props[1].Default);
      Assert.Null(props[1].FileDescription.Filter);
    }

    [Fact]
    public void Create_TriesTheFormatsNewestFirst()
    {
      string files = "<FileDescription filter='*.txt' namespace='urn:out'/>";
      // The 1.0 Config comes first in the document, yet the 1.2 one is the one read.
      IReportMetadata meta = _Create(_Config("1.0", "<Title>old</Title>")
        + _Config("1.2", "<Title>newer</Title>" + files));
      Assert.Equal("newer", meta.Title);
      // 1.2 and older ask for the 1.0 properties layout, whatever the document says.
      Assert.Equal("urn:Pelvevel:DevPartner:CustomReports:ReportProperties:1.0",
        meta.PropertiesNamespace);
      Assert.Equal("urn:out", meta.FileDescription.Namespace);
      // A filter with no label is the pattern alone.
      Assert.Equal("*.txt", meta.FileDescription.Filter);

      // For 1.1 and 1.0 the file description namespace is expected to be null, although the
      // element declares one.
      foreach (string version in new[] { "1.1", "1.0" })
      {
        meta = _Create(_Config(version, "<Title>" + version + "</Title>" + files));
        Assert.Equal(version, meta.Title);
        Assert.Equal("urn:Pelvevel:DevPartner:CustomReports:ReportProperties:1.0",
          meta.PropertiesNamespace);
        Assert.Null(meta.FileDescription.Namespace);
      }
    }

    [Fact]
    public void Create_NoReadableMetadata_GivesDefaults()
    {
      // A file that does not exist still gives an object rather than null, carrying 2.0 defaults
      // and no properties.
      IReportMetadata meta = ReportMetadata.Create(_files.PathOf("missing.xsl"));
      Assert.Null(meta.Title);
      Assert.Equal("urn:DevPartner:CustomReports:ReportProperties:2.0", meta.PropertiesNamespace);
      Assert.Empty(meta.Properties.ToList());
      Assert.Null(meta.FileDescription.Filter);
    }

    [Fact]
    public void Create_PicksTextsByTheUILanguage()
    {
      CultureInfo culture = CultureInfo.CurrentUICulture;
      try
      {
        // Under de-DE, the Title with xml:lang 'de' is expected to win over the untagged Title and
        // the English one.
        CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
        IReportMetadata meta = _Create(_Config("2.0", "<Title>none</Title>"
          + "<Title xml:lang='de'>Deutsch</Title><Title xml:lang='en'>English</Title>"
          + "<Description xml:lang='en-US'>English</Description><Description>none</Description>"
          + "<Description xml:lang='fr'>French</Description>"));
        Assert.Equal("Deutsch", meta.Title);
        // With no entry in the UI language, the last one in English or with no xml:lang.
        Assert.Equal("none", meta.Description);
      }
      finally
      {
        // The UI culture is restored so that later code on this thread sees the original language.
        CultureInfo.CurrentUICulture = culture;
      }
    }
  }

  /// <summary>
  /// Gives the property enumerator a ToList, because it exposes only GetEnumerator and so has no
  /// LINQ methods.
  /// </summary>
  static class PropertyEnumeratorExtensions
  {
    public static List<IReportMetadataProperty> ToList(
      this IReportMetadataPropertyEnumerator properties)
    {
      List<IReportMetadataProperty> list = new List<IReportMetadataProperty>();
      foreach (IReportMetadataProperty p in properties)
        list.Add(p);
      return list;
    }
  }
}

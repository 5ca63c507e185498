/*
 * Tests Report end to end against temporary stylesheets. The tests cover how relative paths and
 * includes resolve, the locale parameter, the properties layout chosen from the template's
 * metadata, and the BeforeRender and AfterRender events. They also cover Load and Clear, how
 * compile and run failures are wrapped in ReportError, and the static trace collector.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Saxon.Api;
using Xunit;

namespace QuabeVex.DevPartner.CustomReports.Tests
{
  public class ReportTests
  {
    /// <summary>
    /// A plain IReportOptions whose fields each test fills as it needs.
    /// </summary>
    class Options : IReportOptions
    {
      public string Template { get; set; }
      public string Destination { get; set; }
      public string PropertiesFile { get; set; }
      public IReportProperties Properties { get; set; }
    }

    TempFiles _files = new TempFiles();

    // Writes the value of each property, in order, as "name=value;".
    const string _LIST = "<xsl:template match='/'><xsl:for-each select='*/*'>"
      + "<xsl:value-of select='concat(@name, \"=\", @value, \";\")'/>"
      + "</xsl:for-each></xsl:template>";

    /// <summary>
    /// pairs alternates names and values, so it must have an even length; "a", "1" sets property a
    /// to "1".
    /// </summary>
    Report _NewReport(string body, params string[] pairs)
    {
      Report report = new Report();
      report.Template = _files.Write("t.xsl", TempFiles.Stylesheet("", body));
      report.Destination = _files.PathOf("out.txt");
      for (int i = 0; i < pairs.Length; i += 2)
        report.Properties[pairs[i]] = pairs[i + 1];
      return report;
    }

    [Fact]
    public void Render_RelativeTemplateWithInclude_WritesDestinationWithLocale()
    {
      _files.Write("reports/common.xsl", TempFiles.Stylesheet("", "<xsl:template name='who'>"
        + "<xsl:value-of select='*/*[@name=\"who\"]/@value'/></xsl:template>"));
      _files.Write("reports/main.xsl", TempFiles.Stylesheet("<xsl:include href='common.xsl'/>"
        + "<xsl:param name='locale'/>", "<xsl:template match='/'>"
        + "<xsl:call-template name='who'/>:<xsl:value-of select='$locale'/></xsl:template>"));
      // The current directory and culture are process or thread state, so both are saved here and
      // restored in finally.
      string folder = Environment.CurrentDirectory;
      CultureInfo culture = CultureInfo.CurrentCulture;
      try
      {
        // The relative Template and Destination are expected to resolve against the current
        // directory, and common.xsl against the directory of main.xsl.
        Environment.CurrentDirectory = _files.Dir;
        // The locale parameter is expected to carry CurrentCulture's name, so the output ends
        // ":de-DE".
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        Report report = new Report();
        report.Template = "reports/main.xsl";
        report.Destination = "out.txt";
        report.Properties["who"] = "Ann";

        Assert.True(report.Render());
        Assert.Equal("Ann:de-DE", File.ReadAllText(_files.PathOf("out.txt")));
      }
      finally
      {
        Environment.CurrentDirectory = folder;
        CultureInfo.CurrentCulture = culture;
      }
    }

    /// <summary>
    /// 2.0 metadata, and an unknown namespace, are expected to give the 2.0 properties layout; 1.0
    /// through 1.2 give the 1.0 layout.
    /// </summary>
    [Theory]
    [InlineData("urn:DevPartner:CustomReports:ReportMetadata:2.0", "2.0")]
    [InlineData("urn:Pelvevel:DevPartner:CustomReports:ReportMetadata:1.2", "1.0")]
    [InlineData("urn:Pelvevel:DevPartner:CustomReports:ReportMetadata:1.1", "1.0")]
    [InlineData("urn:Pelvevel:DevPartner:CustomReports:ReportMetadata:1.0", "1.0")]
    [InlineData("urn:unknown", "2.0")]
    public void Render_WritesPropertiesInTheLayoutTheMetadataAsksFor(string metadata, string layout)
    {
      Report report = new Report();
      report.Template = _files.Write("t.xsl", TempFiles.Stylesheet(
        "<meta:Config xmlns:meta='" + metadata + "'/>",
        "<xsl:template match='/'><xsl:value-of select='namespace-uri(*)'/></xsl:template>"));
      report.Destination = _files.PathOf("out.txt");

      Assert.True(report.Render());
      // The stylesheet writes the namespace URI of the properties document's root, so its ending
      // names the layout.
      Assert.EndsWith("ReportProperties:" + layout, File.ReadAllText(report.Destination));
    }

    [Fact]
    public void Render_EmptyFilePropertyAfterBeforeRender_ReturnsFalseAndRunsNothing()
    {
      Report report = new Report();
      report.Template = _files.PathOf("missing.xsl");
      report.Destination = _files.PathOf("out.txt");
      report.Properties["input"] = "data.xml";
      report.Properties.AddAttribute("input", "file");
      // An empty value for a property with the "file" attribute makes Render return false and
      // write nothing. The report keeps "data.xml", because the handler changes only the copy used
      // for this run.
      report.BeforeRender += (sender, e) => e.Properties["input"] = "";

      Assert.False(report.Render());
      Assert.False(File.Exists(report.Destination));
      Assert.Equal("data.xml", report.Properties["input"]);
    }

    [Fact]
    public void Render_Events_BeforeRenderChangesOnlyThatRun()
    {
      Report report = new Report();
      List<string> fired = new List<string>();
      report.TemplateChanged += (sender, e) => fired.Add("template");
      report.DestinationChanged += (sender, e) => fired.Add("destination");
      report.Template = _files.PathOf("missing.xsl");
      report.Destination = _files.PathOf("unused.txt");
      report.Properties["a"] = "1";
      string template = _files.Write("t.xsl", TempFiles.Stylesheet("", _LIST));
      string output = _files.PathOf("out.txt");
      // Changes made here apply to this run only: it renders the real template into output with
      // a=2. Afterwards the report still holds its own template, destination and values.
      report.BeforeRender += (sender, e) =>
      {
        e.Properties["a"] = "2";
        e.Template = template;
        e.Destination = output;
      };
      string written = null;
      report.AfterRender += (sender, e) => written = File.ReadAllText(e.Destination);

      Assert.True(report.Render());
      Assert.Equal("a=2;", written);
      // Only the two assignments to the report's properties fire the change events; the changes
      // made in BeforeRender do not.
      Assert.Equal(new[] { "template", "destination" }, fired);
      Assert.Equal("1", report.Properties["a"]);
      Assert.Equal(_files.PathOf("missing.xsl"), report.Template);
      Assert.False(File.Exists(_files.PathOf("unused.txt")));
    }

    [Fact]
    public void Load_MergesOptionsOnTheFileAndKeepsNothingOfAnEarlierLoad()
    {
      string file = _files.Write("p.xml", "<Properties xmlns="
        + "'urn:Pelvevel:DevPartner:CustomReports:ReportProperties:1.0'>"
        + "<Property name='a' value='1'/><Property name='b' value='2'/></Properties>");
      IReportProperties given = ReportProperties.Create();
      given["b"] = "3";
      given.AddAttribute("b", "file");

      // The properties file is read first, then the given set is merged over it: b is 2 in the
      // file but ends as 3 with the file attribute.
      Report report = new Report(new Options { Template = "t.xsl", Destination = "o.txt",
        PropertiesFile = file, Properties = given });
      Assert.Equal("t.xsl", report.Template);
      Assert.Equal("o.txt", report.Destination);
      Assert.Equal("1", report.Properties["a"]);
      Assert.Equal("3", report.Properties["b"]);
      Assert.True(report.Properties.ContainsAttribute("b", "file"));

      // Load is expected to replace everything, so options with no template and no properties
      // leave both empty.
      report.Load(new Options { Destination = "p.txt" });
      Assert.Null(report.Template);
      Assert.Equal("p.txt", report.Destination);
      Assert.Empty(report.Properties);

      report.Load(new Options { Template = "t.xsl", Properties = given });
      // Clear is expected to empty the template, destination, values and attributes alike.
      report.Clear();
      Assert.Null(report.Template);
      Assert.Null(report.Destination);
      Assert.Empty(report.Properties);
      Assert.Empty(report.Properties.Attributes.SelectMany(kv => kv.Value));
    }

    [Fact]
    public void Render_StaticErrors_ReportTheCompilersErrors()
    {
      Report report = _NewReport(
        "<xsl:template match='/'><xsl:value-of select='(('/></xsl:template>");

      ReportError err = Assert.Throws<ReportError>(() => report.Render());
      // A stylesheet that does not compile gives no inner exception; each static error is listed
      // in the message with its line.
      Assert.Null(err.InnerException);
      Assert.Contains("line 1: Unexpected token", err.Message);
    }

    [Fact]
    public void Render_FailuresOfARun_AreWrappedInReportError()
    {
      Report report = _NewReport("<xsl:template match='/'>"
        + "<xsl:message terminate='yes'>stopped here</xsl:message></xsl:template>");
      ReportError err = Assert.Throws<ReportError>(() => report.Render());
      // A run that terminates is expected to surface as a DynamicError inside ReportError. A
      // template that does not exist surfaces as a FileNotFoundException.
      Assert.IsType<DynamicError>(err.InnerException);
      Assert.Contains("stopped here", err.Message);

      report.Template = _files.PathOf("missing.xsl");
      err = Assert.Throws<ReportError>(() => report.Render());
      Assert.IsType<FileNotFoundException>(err.InnerException);
    }

    [Fact]
    public void Tracer_CollectsALineForEachTemplateEntered()
    {
      Report report = _NewReport("<xsl:template match='/'><xsl:apply-templates select='*/*'/>"
        + "</xsl:template>\n<xsl:template match='*'><xsl:message>own</xsl:message></xsl:template>",
        "a", "1", "b", "2");
      try
      {
        // Tracer is static and shared by all reports, so it is cleared before the run and switched
        // off in finally.
        Report.Tracer.Enabled = true;
        Report.Tracer.Clear();
        Assert.True(report.Render());
        Assert.Equal(new[] { "xsl:template match=\"/\" line 1", "xsl:template match=\"*\" line 2",
          "xsl:template match=\"*\" line 2" }, Report.Tracer.ToArray());

        Report.Tracer.Clear();
        Assert.Empty(Report.Tracer.Messages);

        Report.Tracer.Enabled = false;
        // With tracing off, a render adds no trace lines.
        Assert.True(report.Render());
        Assert.Empty(Report.Tracer.Messages);
      }
      finally
      {
        Report.Tracer.Enabled = false;
      }
    }
  }
}

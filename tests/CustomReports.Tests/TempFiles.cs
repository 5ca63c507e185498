using System.IO;
using Xunit;

// Report.Tracer and the current folder are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuabeVex.DevPartner.CustomReports.Tests
{
  /// <summary>
  /// A new temporary folder for the templates, metadata and properties files of one test.
  /// </summary>
  class TempFiles
  {
    public readonly string Dir = Directory.CreateTempSubdirectory().FullName;

    public string PathOf(string name)
    {
      return Path.Combine(Dir, name);
    }

    public string Write(string name, string text)
    {
      string path = PathOf(name);
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      File.WriteAllText(path, text);
      return path;
    }

    /// <summary>
    /// A stylesheet with text output; top goes before its templates, body is its templates.
    /// </summary>
    public static string Stylesheet(string top, string body)
    {
      return "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>"
        + "<xsl:output method='text'/>" + top + body + "</xsl:stylesheet>";
    }
  }
}

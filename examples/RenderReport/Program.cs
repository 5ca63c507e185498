using System;
using QuabeVex.DevPartner.CustomReports;

namespace RenderReport
{
  /// <summary>
  /// The report options from the command line: template, destination, an optional properties file.
  /// </summary>
  class CommandLineOptions : IReportOptions
  {
    string[] _args;

    public CommandLineOptions(string[] args)
    {
      _args = args;
    }

    public string Template { get { return _args[0]; } }

    public string Destination { get { return _args[1]; } }

    public string PropertiesFile { get { return _args.Length > 2 ? _args[2] : null; } }

    public IReportProperties Properties { get { return null; } }
  }

  /// <summary>
  /// An example caller: renders a template over a properties file into a destination file.
  /// </summary>
  static class Program
  {
    static int Main(string[] args)
    {
      if (args.Length < 2)
      {
        Console.Error.WriteLine("usage: RenderReport TEMPLATE DESTINATION [PROPERTIES]");
        return 2;
      }
      IReportOptions options = new CommandLineOptions(args);
      Console.WriteLine("Template: " + ReportMetadata.Create(options.Template).Title);
      try
      {
        Report report = new Report(options);
        if (report.Render())
          Console.WriteLine("Wrote " + report.Destination);
        else
          Console.WriteLine("Skipped: a file property is empty");
      }
      catch (ReportError err)
      {
        Console.Error.WriteLine(err.Message);
        return 1;
      }
      return 0;
    }
  }
}

namespace QuabeVex.DevPartner.CustomReports
{
  /// <summary>
  /// What Report's constructor and Load take; the library's caller implements it.
  /// </summary>
  public interface IReportOptions
  {
    string Template { get; }

    string Destination { get; }

    /// <summary>
    /// Path of a properties file, in the 2.0 or 1.0 layout, or null.
    /// </summary>
    string PropertiesFile { get; }

    IReportProperties Properties { get; }
  }
}

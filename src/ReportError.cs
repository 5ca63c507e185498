using System;
using System.Collections.Generic;
using Saxon.Api;

namespace QuabeVex.DevPartner.CustomReports
{
  /// <summary>
  /// Thrown by Report.Render: either the failure of a run, kept as the inner exception, or the
  /// static errors of a template that does not compile.
  /// </summary>
  public class ReportError : Exception
  {
    public ReportError(Exception inner)
      : base(inner.Message, inner)
    {
    }

    public ReportError(IList<StaticError> errors)
      : base(_Format(errors))
    {
    }

    static string _Format(IList<StaticError> errors)
    {
      List<string> lines = new List<string>();
      lines.Add("The template has " + errors.Count + " static error(s):");
      foreach (StaticError err in errors)
        lines.Add(err.LineNumber > 0 ? "line " + err.LineNumber + ": " + err.Message : err.Message);
      return string.Join(Environment.NewLine, lines.ToArray());
    }
  }
}

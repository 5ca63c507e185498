// A stand-in for Saxon-HE's .NET API: the configuration and trace types that CustomReports calls.
using System;

namespace net.sf.saxon
{
  public class Configuration
  {
    /// <summary>
    /// Stylesheets compiled while a listener is set are traced into it.
    /// </summary>
    public void setTraceListener(trace.TraceListener listener)
    {
      TraceListener = listener;
    }

    internal trace.TraceListener TraceListener;
  }
}

namespace net.sf.saxon.trace
{
  public abstract class TraceListener
  {
    internal abstract void Trace(string line);
  }

  /// <summary>
  /// Writes a line for each xsl:template entered, naming it and its line in the stylesheet.
  /// </summary>
  public class XSLTTraceListener : TraceListener
  {
    java.io.PrintStream _output;

    public void setOutputDestination(java.io.PrintStream output)
    {
      _output = output;
    }

    internal override void Trace(string line)
    {
      if (_output != null)
        _output.println(line);
    }
  }
}

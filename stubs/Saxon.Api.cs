// A stand-in for Saxon-HE's .NET API (Saxon.Api), which no registry here serves. It holds only the
// members that CustomReports calls, and hands the transformation on to .NET's own
// System.Xml.Xsl.XslCompiledTransform, so it runs XSLT 1.0 only.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Xsl;
using net.sf.saxon.trace;

namespace Saxon.Api
{
  public class Processor
  {
    net.sf.saxon.Configuration _configuration = new net.sf.saxon.Configuration();

    public net.sf.saxon.Configuration Implementation
    {
      get { return _configuration; }
    }

    public XsltCompiler NewXsltCompiler()
    {
      return new XsltCompiler(_configuration);
    }

    public DocumentBuilder NewDocumentBuilder()
    {
      return new DocumentBuilder();
    }
  }

  public class XsltCompiler
  {
    public Uri BaseUri { get; set; }

    /// <summary>
    /// Compile adds a StaticError here for a stylesheet that does not compile.
    /// </summary>
    public IList ErrorList { get; set; }

    internal XsltCompiler(net.sf.saxon.Configuration configuration)
    {
      _configuration = configuration;
    }

    /// <summary>
    /// Reads the stylesheet with BaseUri as its base URI, so that its relative xsl:include and
    /// xsl:import resolve against it. While the configuration has a trace listener, each
    /// xsl:template is given a first xsl:message that names it for the trace.
    /// </summary>
    public XsltExecutable Compile(TextReader reader)
    {
      TraceListener listener = _configuration.TraceListener;
      try
      {
        XDocument doc = XDocument.Load(XmlReader.Create(reader, null, BaseUri.AbsoluteUri),
          LoadOptions.SetBaseUri | LoadOptions.SetLineInfo | LoadOptions.PreserveWhitespace);
        if (listener != null)
          _AddTrace(doc);

        XslCompiledTransform xslt = new XslCompiledTransform();
        xslt.Load(doc.CreateReader(), new XsltSettings(true, false), new XmlUrlResolver());
        return new XsltExecutable(xslt, listener);
      }
      catch (Exception err)
      {
        StaticError error = new StaticError(err);
        ErrorList.Add(error);
        throw error;
      }
    }

    /// <summary>
    /// Trace lines are told apart from the template's own messages by this prefix.
    /// </summary>
    internal static readonly string _TRACE_MARK = Guid.NewGuid().ToString("N") + " ";

    static readonly XNamespace _XSL = "http://www.w3.org/1999/XSL/Transform";

    net.sf.saxon.Configuration _configuration;

    static void _AddTrace(XDocument doc)
    {
      foreach (XElement template in doc.Descendants(_XSL + "template").ToList())
      {
        // The line names the template by its match, or else its name, for example
        // 'xsl:template match="/" line 3'.
        XElement message = new XElement(_XSL + "message",
          string.Format("{0}xsl:template {1} line {2}", _TRACE_MARK,
            template.Attribute("match") ?? template.Attribute("name"),
            ((IXmlLineInfo)template).LineNumber));
        // xsl:param must stay first in a template, so the message goes after the last of them.
        XElement param = template.Elements(_XSL + "param").LastOrDefault();
        if (param != null)
          param.AddAfterSelf(message);
        else
          template.AddFirst(message);
      }
    }
  }

  public class XsltExecutable
  {
    XslCompiledTransform _xslt;
    TraceListener _listener;

    internal XsltExecutable(XslCompiledTransform xslt, TraceListener listener)
    {
      _xslt = xslt;
      _listener = listener;
    }

    public XsltTransformer Load()
    {
      XsltArgumentList args = new XsltArgumentList();
      if (_listener != null)
        args.XsltMessageEncountered += _OnMessage;
      return new XsltTransformer(_xslt, args);
    }

    void _OnMessage(object sender, XsltMessageEncounteredEventArgs e)
    {
      // The template's own messages go to the console, as they do when nothing traces.
      if (e.Message.StartsWith(XsltCompiler._TRACE_MARK, StringComparison.Ordinal))
        _listener.Trace(e.Message.Substring(XsltCompiler._TRACE_MARK.Length));
      else
        Console.WriteLine(e.Message);
    }
  }

  public class XsltTransformer
  {
    XslCompiledTransform _xslt;
    XsltArgumentList _args;

    internal XsltTransformer(XslCompiledTransform xslt, XsltArgumentList args)
    {
      _xslt = xslt;
      _args = args;
    }

    public XdmNode InitialContextNode { get; set; }

    public void SetParameter(QName name, XdmValue value)
    {
      _args.AddParam(name.LocalName, name.Uri, value._value);
    }

    /// <summary>
    /// Writes the result as the stylesheet's xsl:output asks; it is complete once the destination
    /// is closed. A failure while running is thrown as DynamicError.
    /// </summary>
    public void Run(XmlDestination destination)
    {
      Stream output = destination._Open();
      try
      {
        _xslt.Transform((IXPathNavigable)InitialContextNode._value, _args, output);
      }
      catch (XsltException err)
      {
        throw new DynamicError(err);
      }
    }
  }

  public class DocumentBuilder
  {
    public Uri BaseUri { get; set; }

    public XdmNode Build(XmlNode node)
    {
      XmlReader reader = XmlReader.Create(new StringReader(node.OuterXml), null,
        BaseUri != null ? BaseUri.AbsoluteUri : null);
      return new XdmNode(new XPathDocument(reader));
    }
  }

  public class XdmValue
  {
    internal object _value;
  }

  public class XdmAtomicValue : XdmValue
  {
    public XdmAtomicValue(string value)
    {
      _value = value;
    }
  }

  public class XdmNode : XdmValue
  {
    internal XdmNode(IXPathNavigable node)
    {
      _value = node;
    }
  }

  public class QName
  {
    internal string Uri;
    internal string LocalName;

    /// <summary>
    /// Reads "{uri}local", or a plain "local" in no namespace.
    /// </summary>
    public static QName FromClarkName(string name)
    {
      QName q = new QName();
      int end = name.StartsWith("{") ? name.IndexOf('}') : -1;
      q.Uri = end > 0 ? name.Substring(1, end - 1) : "";
      q.LocalName = name.Substring(end + 1);
      return q;
    }
  }

  public abstract class XmlDestination
  {
    internal abstract Stream _Open();

    public abstract void Close();
  }

  public class Serializer : XmlDestination
  {
    string _file;
    Stream _output;

    public void SetOutputFile(string name)
    {
      _file = name;
    }

    internal override Stream _Open()
    {
      _output = new FileStream(_file, FileMode.Create);
      return _output;
    }

    public override void Close()
    {
      if (_output != null)
        _output.Close();
    }
  }

  public class StaticError : Exception
  {
    /// <summary>
    /// The message names the cause behind a bare "XSLT compile error.", such as a missing include.
    /// </summary>
    internal StaticError(Exception err)
      : base(err.InnerException != null ? err.Message + " " + err.InnerException.Message
        : err.Message, err)
    {
      XsltException xslt = err as XsltException;
      LineNumber = xslt != null ? xslt.LineNumber : 0;
    }

    /// <summary>
    /// The line in the stylesheet, or 0 where it is not known.
    /// </summary>
    public int LineNumber { get; private set; }
  }

  public class DynamicError : Exception
  {
    internal DynamicError(Exception err)
      : base(err.Message, err)
    {
    }
  }
}

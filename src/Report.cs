/*
 * Renders a report by running an XSLT stylesheet, compiled with Saxon, over an XML document built
 * from named properties, and serializes the result to a destination file. A Report holds a
 * template path, a destination path and a property set. Load fills these from options and Clear
 * resets them, and every assignment to Template or Destination raises the matching change event.
 * Render copies the three into event arguments and raises BeforeRender so handlers can adjust that
 * copy. It then compiles the template and builds the context node in the properties namespace
 * named by the template's metadata. Finally it runs the transform and raises AfterRender. One
 * lazily created Processor is shared by every instance and by the static Tracer, which attaches a
 * trace listener to it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Saxon.Api;
using net.sf.saxon.trace;

namespace QuabeVex.DevPartner.CustomReports
{
  public class Report
  {
    #region public property
    /// <summary>
    /// Returns the live set, not a copy; Load replaces it when a properties file is given, so a
    /// reference kept from before Load may no longer be the set Render reads.
    /// </summary>
    public IReportProperties Properties
    {
      get
      {
        return _properties;
      }
    }

    public string Template
    {
      get
      {
        return _template;
      }
      set
      {
        _template = value;
        // Fires on every assignment, including one that repeats the same value and the null set by
        // Clear, and handlers receive null instead of ReportEventArgs.
        _Fire(_TemplateChanged, null);
      }
    }

    public string Destination
    {
      get
      {
        return _destination;
      }
      set
      {
        _destination = value;
        _Fire(_DestinationChanged, null);
      }
    }

    /// <summary>
    /// Created on first read and shared by all Report instances, since it controls the trace
    /// listener of the one shared Processor.
    /// </summary>
    public static RenderTracer Tracer
    {
      get
      {
        if (_tracer__do_not_use == null)
          _tracer__do_not_use = new PrivateTracer();
        return _tracer__do_not_use;
      }
    }
    #endregion

    #region public  method
    /// <summary>
    /// Returns false, without opening any output, when any property tagged with the "file"
    /// attribute has an empty value, and true once output is written. Every other failure reaches
    /// the caller as a ReportError, with DynamicError and all other exceptions wrapped in one.
    /// </summary>
    public bool Render()
    {
      try
      {
        string path;
        XsltTransformer xslt;
        XmlDestination doc;

        // The arguments hold a clone of the properties, so BeforeRender handlers can change
        // values, template and destination for this render only, leaving the Report's own state
        // untouched.
        ReportEventArgs args = new _PrivateEventArgs(Properties, Template, Destination);
        _Fire(_BeforeRender, args);

        // The check runs after BeforeRender, so handlers can fill in paths first; for example a
        // key "input" tagged "file" with value "" makes Render return false here.
        foreach (string key in new List<string>(args.Properties.Keys))
          if (args.Properties.ContainsAttribute(key, "file"))
          {
            path = args.Properties[key];
            if (path.Length <= 0)
              return false;
          }

        // The template path is used twice: it is compiled here and loaded again as metadata to
        // find the properties namespace. A template with no recognised metadata gets the empty
        // reader's 2.0 default.
        xslt = _NewTransformer(args.Template);
        xslt.InitialContextNode = _NewContextNode(args.Properties,
          ReportMetadata.Create(args.Template).PropertiesNamespace);
        // Set up after compilation, so stylesheet and metadata errors are raised before any
        // destination is prepared.
        doc = _NewDestination(args.Destination);

        try
        {
          xslt.Run(doc);
        }
        finally
        {
          // The destination is closed only after Run returns, so the output file is complete
          // before AfterRender fires; it is closed when Run fails as well.
          doc.Close();
        }

        // Handlers get the same argument object BeforeRender saw, including any changes made to
        // it.
        _Fire(_AfterRender, args);
      }
      catch (ReportError err)
      {
        throw err;
      }
      catch (DynamicError err)
      {
        throw new ReportError(err);
      }
      catch (Exception err)
      {
        throw new ReportError(err);
      }
      return true;
    }
    #endregion

    #region public event
    /// <summary>
    /// Each event is stored in a private delegate field, so that _Fire can invoke it.
    /// </summary>
    public event EventHandler<ReportEventArgs> BeforeRender
    {
      add { _BeforeRender += value; }
      remove { _BeforeRender -= value; }
    }

    public event EventHandler<ReportEventArgs> AfterRender
    {
      add { _AfterRender += value; }
      remove { _AfterRender -= value; }
    }

    public event EventHandler<ReportEventArgs> TemplateChanged
    {
      add { _TemplateChanged += value; }
      remove { _TemplateChanged -= value; }
    }

    public event EventHandler<ReportEventArgs> DestinationChanged
    {
      add { _DestinationChanged += value; }
      remove { _DestinationChanged -= value; }
    }
    #endregion

    #region class constructor
    public Report()
    {
    }

    /// <summary>
    /// Same as the empty constructor followed by Load, so the change events raised during Load
    /// reach no handler.
    /// </summary>
    public Report(IReportOptions options)
    {
      Load(options);
    }
    #endregion

    #region public  method
    /// <summary>
    /// Starts from Clear, so each change event fires twice: once with null and once with the new
    /// value. A properties file replaces the whole set, while options.Properties are merged on top,
    /// overwriting equal keys and adding their attributes.
    /// </summary>
    public void Load(IReportOptions options)
    {
      Clear();
      Template = options.Template;
      Destination = options.Destination;
      if (options.PropertiesFile != null)
      {
        XmlDocument file = new XmlDocument();
        // Reads a path or URL; if it throws, the exception leaves Load with Clear and the new
        // template and destination already applied.
        file.Load(options.PropertiesFile);
        _properties = ReportProperties.Create(file);
      }
      if (options.Properties != null)
        Properties.AddProperties(options.Properties);
    }

    public void Clear()
    {
      Template = null;
      Destination = null;
      Properties.Clear();
    }
    #endregion

    #region private type
    /// <summary>
    /// Snapshot given to handlers: it owns a cloned property set, and its settable Template and
    /// Destination affect only the render in progress.
    /// </summary>
    class _PrivateEventArgs : ReportEventArgs
    {
      IReportProperties _properties;
      string _template;
      string _destination;

      public _PrivateEventArgs(IReportProperties properties, string template, string destination)
      {
        _properties = properties.Clone() as IReportProperties;
        _template = template;
        _destination = destination;
      }

      public override IReportProperties Properties
      {
        get
        {
          return _properties;
        }
      }

      public override string Template
      {
        get
        {
          return _template;
        }
        set
        {
          _template = value;
        }
      }

      public override string Destination
      {
        get
        {
          return _destination;
        }
        set
        {
          _destination = value;
        }
      }
    }

    /// <summary>
    /// Collects Saxon trace output in an in-memory byte buffer. Turning Enabled on installs the
    /// listener on the shared Processor, and turning it off removes the listener and empties the
    /// buffer.
    /// </summary>
    class PrivateTracer : RenderTracer
    {
      public override bool Enabled
      {
        get
        {
          return _enabled;
        }
        set
        {
          _enabled = value;
          // The listener is built once and reused, so output from successive renders collects in
          // the same buffer until Clear or disabling resets it.
          _TraceListener = _enabled ? _CreateListener() : null;
        }
      }

      public override string Messages
      {
        get
        {
          if (!Enabled)
            return "";
          // Decodes everything written since the last reset, using the same UTF-8 encoding the
          // PrintStream writes with.
          return _buffer.toString(_ENCODING);
        }
      }

      public override void Clear()
      {
        // _buffer stays null until the tracer is first enabled.
        if (_buffer != null)
          _buffer.reset();
      }

      const string _ENCODING = "UTF-8";

      bool _enabled = false;
      java.io.ByteArrayOutputStream _buffer;
      XSLTTraceListener _listener;

      net.sf.saxon.trace.TraceListener _TraceListener
      {
        set
        {
          // Set on the Processor that every Report compiles through, so tracing covers renders
          // from all instances.
          Report._Processor.Implementation.setTraceListener(value);
          if (value == null)
            Clear();
        }
      }

      net.sf.saxon.trace.TraceListener _CreateListener()
      {
        if (_listener != null)
          return _listener;

        _buffer = new java.io.ByteArrayOutputStream();
        _listener = new XSLTTraceListener();
        _listener.setOutputDestination(new java.io.PrintStream(_buffer, false, _ENCODING));
        return _listener;
      }
    }
    #endregion

    #region private field
    static Processor _processor__do_not_use = null;
    static RenderTracer _tracer__do_not_use = null;
    /// <summary>
    /// Fixed base URI for the properties document built in _NewContextNode; no file is read from
    /// it.
    /// </summary>
    static readonly Uri _REPORT_PROPERTIES_URI = new Uri("urn:DevPartner:CustomReports:ReportProperties:Instance");

    /// <summary>
    /// Starts as an empty set, so Properties and Clear work before any Load.
    /// </summary>
    IReportProperties _properties = ReportProperties.Create();

    EventHandler<ReportEventArgs> _BeforeRender;
    EventHandler<ReportEventArgs> _AfterRender;
    EventHandler<ReportEventArgs> _TemplateChanged;
    EventHandler<ReportEventArgs> _DestinationChanged;

    string _template;
    string _destination;
    #endregion

    #region private  method
    /// <summary>
    /// The name is opened as a file relative to the current directory and is also resolved against
    /// the current directory URI to set the stylesheet's base. Relative references inside the
    /// stylesheet therefore resolve beside it. The returned transformer already carries the
    /// "locale" parameter.
    /// </summary>
    XsltTransformer _NewTransformer(string name)
    {
      XsltCompiler compiler = _Processor.NewXsltCompiler();
      compiler.BaseUri = new Uri(_CurrentDirectoryUri(), name);
      // A fresh list for each compile, so the ReportError thrown below holds only this template's
      // errors.
      compiler.ErrorList = new List<StaticError>();

      XsltExecutable exec = null;

      TextReader reader = new StreamReader(name);
      try
      {
        exec = compiler.Compile(reader);
      }
      catch
      {
        throw new ReportError((IList<StaticError>)compiler.ErrorList);
      }
      finally
      {
        reader.Close();
      }
      XsltTransformer xslt = exec.Load();
      // For example, under culture en-US the stylesheet's locale parameter receives "en-US".
      xslt.SetParameter(_LOCALE_NAME, _LOCALE_VALUE);

      return xslt;
    }

    XdmNode _NewContextNode(IReportProperties p, string nsuri)
    {
      DocumentBuilder builder = _Processor.NewDocumentBuilder();
      builder.BaseUri = _REPORT_PROPERTIES_URI;
      // The properties are written in the namespace the template's metadata requests, so the
      // element names match what the stylesheet's XPath expects.
      return builder.Build(p.ToXmlDocument(nsuri));
    }

    XmlDestination _NewDestination(string name)
    {
      Serializer ds = new Serializer();
      ds.SetOutputFile(name);
      return ds;
    }

    /// <summary>
    /// Handlers run synchronously on the caller's thread; one that throws stops the rest, and
    /// inside Render its exception reaches the caller as a ReportError.
    /// </summary>
    void _Fire(EventHandler<ReportEventArgs> e, ReportEventArgs args)
    {
      if (e != null)
        e(this, args);
    }

    static Uri _CurrentDirectoryUri()
    {
      // The trailing separator (a backslash on Windows, a slash elsewhere) makes the directory
      // count as a base, so that resolving "r.xsl" against it gives C:\dir\r.xsl rather than
      // C:\r.xsl.
      return new Uri(Environment.CurrentDirectory + Path.DirectorySeparatorChar);
    }

    #endregion

    #region static  property

    /// <summary>
    /// One Processor per process, created on first use; compilers, document builders and the
    /// tracer's listener all attach to it.
    /// </summary>
    static Processor _Processor
    {
      get
      {
        if (_processor__do_not_use == null)
          _processor__do_not_use = new Processor();
        return _processor__do_not_use;
      }
    }

    static QName _LOCALE_NAME
    {
      get
      {
        // A Clark name without braces has no namespace, so the stylesheet must declare a plain,
        // unprefixed "locale" parameter.
        if (_locale_name__do_not_use == null)
          _locale_name__do_not_use = QName.FromClarkName("locale");
        return _locale_name__do_not_use;
      }
    }
    static QName _locale_name__do_not_use = null;

    static XdmValue _LOCALE_VALUE
    {
      get
      {
        // Built on every read, so a culture change between renders takes effect.
        return new XdmAtomicValue(CultureInfo.CurrentCulture.Name);
      }
    }
    #endregion
  }

  /// <summary>
  /// Properties has no setter, but the set it returns can still be edited by handlers.
  /// </summary>
  public abstract class ReportEventArgs : EventArgs
  {
    public abstract IReportProperties Properties { get; }
    public abstract string Template { get; set; }
    public abstract string Destination { get; set; }
  }

  /// <summary>
  /// Enumerating a tracer yields its Messages as separate non-empty lines.
  /// </summary>
  public abstract class RenderTracer : IEnumerable<string>
  {
    public abstract bool Enabled { get; set; }

    public abstract string Messages { get; }

    public abstract void Clear();

    public IEnumerator<string> GetEnumerator()
    {
      return _SplitNewLines(Messages).GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    static IEnumerable<string> _SplitNewLines(string s)
    {
      // Each newline character is a separator, and empty pieces are dropped, so "a\r\nb\r\n"
      // yields "a" and "b" with no blanks; truly blank lines are dropped too.
      return s.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
    }
  }
}

// A stand-in for Saxon-HE's .NET API: the java.io streams that its trace listener writes to.
using System;
using System.IO;
using System.Text;

namespace java.io
{
  public abstract class OutputStream
  {
    internal abstract void write(byte[] bytes);
  }

  public class ByteArrayOutputStream : OutputStream
  {
    MemoryStream _bytes = new MemoryStream();

    internal override void write(byte[] bytes)
    {
      _bytes.Write(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// Decodes the bytes written so far in the encoding named.
    /// </summary>
    public string toString(string encoding)
    {
      return Encoding.GetEncoding(encoding).GetString(_bytes.ToArray());
    }

    public void reset()
    {
      _bytes.SetLength(0);
    }
  }

  public class PrintStream
  {
    OutputStream _output;
    Encoding _encoding;

    public PrintStream(OutputStream output, bool autoFlush, string encoding)
    {
      _output = output;
      _encoding = Encoding.GetEncoding(encoding);
    }

    internal void println(string line)
    {
      _output.write(_encoding.GetBytes(line + Environment.NewLine));
    }
  }
}

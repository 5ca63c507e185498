/*
 * Tests the property set made by ReportProperties.Create: attributes per name, merging, cloning
 * and clearing. It also round-trips the set through XML in the 2.0 layout, which keeps attributes,
 * and the 1.0 layout, which keeps only names and values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Xunit;

namespace QuabeVex.DevPartner.CustomReports.Tests
{
  public class ReportPropertiesTests
  {
    const string _LAYOUT_1_0 = "urn:Pelvevel:DevPartner:CustomReports:ReportProperties:1.0";

    /// <summary>
    /// "file" is added twice to "input", so the tests can check that an attribute is kept only
    /// once.
    /// </summary>
    static IReportProperties _Sample()
    {
      IReportProperties p = ReportProperties.Create();
      p["input"] = "in.xml";
      p["title"] = "Sales";
      p.AddAttribute("input", "file");
      p.AddAttribute("input", "file");
      p.AddAttribute("input", "required");
      return p;
    }

    /// <summary>
    /// Flattens the attribute lists held under one name into an array, in the order they were
    /// added.
    /// </summary>
    static string[] _AttributesOf(IReportProperties p, string name)
    {
      return p.Attributes.Where(kv => kv.Key == name).SelectMany(kv => kv.Value).ToArray();
    }

    [Fact]
    public void Attributes_AreKeptOnceAndCanBeRemoved()
    {
      IReportProperties p = _Sample();
      Assert.Equal(new[] { "file", "required" }, _AttributesOf(p, "input"));
      Assert.True(p.ContainsAttribute("input", "file"));
      Assert.False(p.ContainsAttribute("title", "file"));

      p.RemoveAttribute("input", "file");
      // "title" has no attributes, and removing one from it is expected to pass quietly.
      p.RemoveAttribute("title", "file");
      Assert.False(p.ContainsAttribute("input", "file"));
    }

    [Fact]
    public void AddPropertiesCloneAndClear()
    {
      IReportProperties p = _Sample();
      IReportProperties other = ReportProperties.Create();
      other["title"] = "Costs";
      other.AddAttribute("input", "output");
      // Merging is expected to overwrite "title" with the other set's value and to append "output"
      // after the attributes "input" already has.
      p.AddProperties(other);
      Assert.Equal("Costs", p["title"]);
      Assert.Equal(new[] { "file", "required", "output" }, _AttributesOf(p, "input"));

      // The clone is expected to be independent: changing its values or attributes leaves p
      // unchanged.
      IReportProperties clone = (IReportProperties)p.Clone();
      clone["title"] = "Changed";
      clone.AddAttribute("input", "changed");
      Assert.Equal("Costs", p["title"]);
      Assert.False(p.ContainsAttribute("input", "changed"));

      clone.Clear();
      Assert.Empty(clone);
      Assert.False(clone.ContainsAttribute("input", "file"));
      // After clearing the clone, p still holds both of its entries.
      Assert.Equal(2, p.Count);
    }

    [Fact]
    public void Layout2_0_RoundTripKeepsValuesAndAttributes()
    {
      XmlDocument doc = _Sample().ToXmlDocument();
      Assert.Equal("urn:DevPartner:CustomReports:ReportProperties:2.0",
        doc.DocumentElement.NamespaceURI);

      IReportProperties read = ReportProperties.Create(doc);
      Assert.Equal("in.xml", read["input"]);
      Assert.Equal("Sales", read["title"]);
      Assert.Equal(new[] { "file", "required" }, _AttributesOf(read, "input"));
    }

    [Fact]
    public void Layout1_0_RoundTripKeepsValuesButNoAttributes()
    {
      XmlDocument doc = _Sample().ToXmlDocument(_LAYOUT_1_0);
      Assert.Equal(_LAYOUT_1_0, doc.DocumentElement.NamespaceURI);
      // The 1.0 layout puts the Property children in the same namespace as the root and writes no
      // "attributes" attribute on them.
      Assert.Equal(_LAYOUT_1_0, doc.DocumentElement.FirstChild.NamespaceURI);
      Assert.Null(doc.DocumentElement.FirstChild.Attributes["attributes"]);

      IReportProperties read = ReportProperties.Create(doc);
      Assert.Equal(new Dictionary<string, string> { { "input", "in.xml" }, { "title", "Sales" } },
        read.ToDictionary(kv => kv.Key, kv => kv.Value));
      Assert.Empty(read.Attributes);
    }
  }
}

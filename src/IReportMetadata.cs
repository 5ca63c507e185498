/*
 * Declares the read-only view of a template's metadata: its title and description, the namespace
 * its properties file uses, its properties, and file descriptions for the output and for each
 * property. Properties are read through an enumerator that foreach can walk.
 */
using System.Collections.Generic;

namespace QuabeVex.DevPartner.CustomReports
{
  /// <summary>
  /// The metadata that a template carries in its Config element.
  /// </summary>
  public interface IReportMetadata
  {
    string Title { get; }

    string Description { get; }

    string PropertiesNamespace { get; }

    IReportMetadataPropertyEnumerator Properties { get; }

    IReportMetadataFileDescription FileDescription { get; }
  }

  public interface IReportMetadataProperty
  {
    string Name { get; }

    string Label { get; }

    bool Required { get; }

    string Type { get; }

    string Default { get; }

    IReportMetadataFileDescription FileDescription { get; }
  }

  public interface IReportMetadataPropertyEnumerator
  {
    /// <summary>
    /// A GetEnumerator method is all foreach needs, so callers can loop over the properties even
    /// though this type does not implement IEnumerable.
    /// </summary>
    IEnumerator<IReportMetadataProperty> GetEnumerator();
  }

  public interface IReportMetadataFileDescription
  {
    string Extension { get; }

    string Filter { get; }

    string AdditionalFiles { get; }

    string Namespace { get; }
  }
}

// Stand-in for the host platform's layout data model: the data model of a wizard's template and
// the diff that a customised template keeps of it.
namespace Matrix42.Pandora.Contracts.ContentWidget.Layout
{
    using System.Collections.Generic;

    /// <summary>
    /// The data model of a template: its properties and data sources.
    /// </summary>
    public class DataModelExtension
    {
        public DataModelProperty[] Properties { get; set; }

        public DataModelSource[] Sources { get; set; }
    }

    /// <summary>
    /// A property of the data model, found by its path.
    /// </summary>
    public class DataModelProperty
    {
        public string Path { get; set; }

        public string Type { get; set; }
    }

    /// <summary>
    /// A data source of the data model: a name and the address it calls.
    /// </summary>
    public class DataModelSource
    {
        public string Name { get; set; }

        public string Path { get; set; }
    }

    /// <summary>
    /// The changes that a customised template made to its data model.
    /// </summary>
    public class DiffDataModelExtentionInfo
    {
        public bool HasChanges { get; set; }

        public Dictionary<string, object> Changes { get; set; }
    }

    /// <summary>
    /// The changes to one part of the data model.
    /// </summary>
    public class DiffDataModelExtentionChange<T>
    {
        public string[] Removed { get; set; }

        public T[] Added { get; set; }

        public Dictionary<string, T> Modified { get; set; }
    }
}

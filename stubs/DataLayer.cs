// Stand-in for the host platform's data layer: the schema reader, fragment and object requests
// and objects, working on the in-memory DataStore.
namespace update4u.SPS.DataLayer.Security
{
    /// <summary>
    /// Whether a request checks the caller's rights; the stand-in has no security.
    /// </summary>
    public enum IsSecured
    {
        Secured,
        NotSecured,
    }
}

namespace update4u.SPS.DataLayer.Schema
{
    /// <summary>
    /// How a class is used in a type.
    /// </summary>
    public enum Cardinality
    {
        NotDefined,
        Fragment_Single,
        Fragment_OverTheAir,
        Fragment_Synchron,
    }
}

namespace update4u.SPS.DataLayer
{
    using System;
    using System.Data;
    using System.Linq;

    /// <summary>
    /// Reads the schema: class and type IDs and how classes are used in types.
    /// </summary>
    public static class SPSDataEngineSchemaReader
    {
        /// <summary>
        /// The ID of a class; an unknown name fails.
        /// </summary>
        public static Guid ClassGetIDFromName(string className)
        {
            return ClassExists(className) ? DataStore.IdOf(className) : throw new ArgumentException($"Unknown class '{className}'");
        }

        /// <summary>
        /// The ID of a type; an unknown name fails.
        /// </summary>
        public static Guid TypeGetIDFromName(string typeName)
        {
            return DataStore.Current.TypeClasses(typeName).Any() ? DataStore.IdOf(typeName) : throw new ArgumentException($"Unknown type '{typeName}'");
        }

        /// <summary>
        /// Whether the class exists.
        /// </summary>
        public static bool ClassExists(string className)
        {
            return className != DataStore.TypesTable && DataStore.Current.Data.Tables.Contains(className);
        }

        /// <summary>
        /// How the type uses the class; NotDefined where it does not.
        /// </summary>
        public static Schema.Cardinality ClassCardinalityUsedInType(string className, string typeName)
        {
            var row = DataStore.Current.TypeClasses(typeName).FirstOrDefault(r => r.Field<string>("Class") == className);
            return row == null ? Schema.Cardinality.NotDefined : (Schema.Cardinality)Enum.Parse(typeof(Schema.Cardinality), row.Field<string>("Cardinality"));
        }
    }

    /// <summary>
    /// Loads fragments of one class.
    /// </summary>
    public static class FragmentRequestBase
    {
        /// <summary>
        /// Loads the given columns of the class's fragments that <paramref name="where"/> selects.
        /// </summary>
        public static DataTable SimpleLoad(Guid classId, string columns, string where)
        {
            return DataStore.Current.Query(DataStore.Current.NameOf(classId), columns, where, out _);
        }
    }

    /// <summary>
    /// A request for one object of a type.
    /// </summary>
    public class ObjectRequest
    {
        private readonly Guid typeId;
        private readonly Guid objectId;

        /// <summary>
        /// Creates the request for the object <paramref name="objectId"/> of the type <paramref name="typeId"/>.
        /// </summary>
        public ObjectRequest(Guid typeId, Guid objectId)
        {
            this.typeId = typeId;
            this.objectId = objectId;
        }

        public Security.IsSecured IsSecured { get; set; }

        public SPSObject SpsObject { get; private set; }

        /// <summary>
        /// Loads the object into <see cref="SpsObject"/>.
        /// </summary>
        public void Load()
        {
            this.SpsObject = new SPSObject(this.typeId, this.objectId);
        }
    }

    /// <summary>
    /// Gives objects by type and ID.
    /// </summary>
    public static class ObjectBroker
    {
        /// <summary>
        /// Loads the object <paramref name="objectId"/> of the type <paramref name="typeId"/>.
        /// </summary>
        public static SPSObject GetObject(Guid typeId, Guid objectId)
        {
            return new SPSObject(typeId, objectId);
        }
    }

    /// <summary>
    /// One object: a copy of its fragments of each class of its type.
    /// </summary>
    public class SPSObject
    {
        private readonly Guid objectId;

        internal SPSObject(Guid typeId, Guid objectId)
        {
            this.objectId = objectId;
            this.ObjectDataSet = new DataSet();
            foreach (var row in DataStore.Current.TypeClasses(DataStore.Current.NameOf(typeId)))
            {
                var table = DataStore.Current.Data.Tables[row.Field<string>("Class")];
                var copy = table.Clone();
                this.ObjectDataSet.Tables.Add(copy);
                foreach (var fragment in table.Rows.Cast<DataRow>().Where(r => r.Field<Guid>(DataStore.ObjectIdColumn) == objectId))
                {
                    copy.ImportRow(fragment);
                }
            }
            if (this.ObjectDataSet.Tables.Cast<DataTable>().All(t => t.Rows.Count == 0))
            {
                throw new ArgumentException($"There is no object {objectId}");
            }
        }

        public DataSet ObjectDataSet { get; }

        /// <summary>
        /// The object's first fragment of the class.
        /// </summary>
        public DataRow this[string className] => this.ObjectDataSet.Tables[className].Rows.Cast<DataRow>().FirstOrDefault();

        /// <summary>
        /// Makes a new fragment of the class for this object; <see cref="AddFragment"/> adds it.
        /// </summary>
        public DataRow CreateFragment(string className)
        {
            var row = this.ObjectDataSet.Tables[className].NewRow();
            row["ID"] = Guid.NewGuid();
            row[DataStore.ObjectIdColumn] = this.objectId;
            return row;
        }

        /// <summary>
        /// Adds a fragment made by <see cref="CreateFragment"/>.
        /// </summary>
        public void AddFragment(string className, DataRow row)
        {
            this.ObjectDataSet.Tables[className].Rows.Add(row);
        }

        /// <summary>
        /// Writes the object's fragments back to the store.
        /// </summary>
        public void Update()
        {
            DataStore.Current.Write(this.ObjectDataSet);
        }
    }

    /// <summary>
    /// One fragment.
    /// </summary>
    public class SPSFragment
    {
        public DataSet FragmentDataSet { get; } = new DataSet();
    }
}

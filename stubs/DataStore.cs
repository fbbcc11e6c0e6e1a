// Stand-in for the host platform's database: one System.Data DataSet read from DataSet XML files
// with their schema. A table per class; a reference attribute is a Guid column with a DataRelation
// from the object it names; the types are the rows of the table "Types". Every change is written
// back to the data file.
namespace update4u.SPS.DataLayer
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// The in-memory store behind the data-layer stand-in.
    /// </summary>
    public class DataStore
    {
        public const string TypesTable = "Types";
        public const string ObjectIdColumn = "Expression-ObjectID";

        private const string Segment = @"(?:T\(\w+\)|\[[^\]]+\]|[A-Za-z_]\w*)";
        private static readonly string Path = $@"{Segment}(?:\.{Segment})*";
        private static readonly Regex Token = new Regex($@"'(?:[^']|'')*'|(?<path>{Path})(?!\w|\s*\()");
        private static readonly string[] Keywords = { "AND", "OR", "NOT", "IN", "IS", "NULL", "LIKE", "TRUE", "FALSE" };

        private readonly string dataFile;

        private DataStore(DataSet data, string dataFile)
        {
            this.Data = data;
            this.dataFile = dataFile;
        }

        /// <summary>
        /// The store that the data layer works on.
        /// </summary>
        public static DataStore Current { get; private set; }

        public DataSet Data { get; }

        /// <summary>
        /// Loads the schema files, then the data file, which takes every change, and makes the
        /// store the current one.
        /// </summary>
        public static DataStore Load(string dataFile, params string[] schemaFiles)
        {
            var data = new DataSet("Store");
            foreach (var file in schemaFiles.Concat(new[] { dataFile }))
            {
                // a file may hold rows of classes that an earlier file defines
                var part = data.Clone();
                part.ReadXml(file, XmlReadMode.ReadSchema);
                data.Merge(part);
            }
            return Current = new DataStore(data, dataFile);
        }

        /// <summary>
        /// The stable ID of a class or type name.
        /// </summary>
        public static Guid IdOf(string name)
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name)));
            }
        }

        /// <summary>
        /// The name of a class or type ID.
        /// </summary>
        public string NameOf(Guid id)
        {
            return this.Data.Tables.Cast<DataTable>().Select(t => t.TableName)
                .Concat(this.Data.Tables[TypesTable].Rows.Cast<DataRow>().Select(r => r.Field<string>("Type")))
                .FirstOrDefault(name => IdOf(name) == id) ?? throw new ArgumentException($"Unknown class or type {id}");
        }

        /// <summary>
        /// The rows of "Types" that name the classes of the type.
        /// </summary>
        public IEnumerable<DataRow> TypeClasses(string typeName)
        {
            return this.Data.Tables[TypesTable].Rows.Cast<DataRow>().Where(r => r.Field<string>("Type") == typeName);
        }

        /// <summary>
        /// Selects the rows of the class that <paramref name="where"/> selects and computes the
        /// comma-separated <paramref name="columns"/> ("path", "path as Alias" or "expression as Alias")
        /// on them; a path follows references and "T(Class)" from the class's rows.
        /// </summary>
        public DataTable Query(string className, string columns, string where, out DataRow[] rows)
        {
            var table = this.Data.Tables[className] ?? throw new ArgumentException($"Unknown class '{className}'");
            var work = new DataTable();
            foreach (DataRow row in table.Rows)
            {
                work.Rows.Add(work.NewRow());
            }

            // each path becomes a column of the work table; Guids compare as text in a filter
            string Rewrite(string text, bool asText) => Token.Replace(text, m =>
                !m.Groups["path"].Success || Keywords.Contains(m.Value.ToUpperInvariant())
                    ? m.Value
                    : "[" + this.PathColumn(table, work, m.Value, asText) + "]");

            var selected = string.IsNullOrWhiteSpace(where) ? work.Select() : work.Select(Rewrite(where, true));
            rows = selected.Select(r => table.Rows[work.Rows.IndexOf(r)]).ToArray();
            var result = new DataTable(className);
            var sources = new List<DataColumn>();
            foreach (var item in SplitTopLevel(columns))
            {
                var alias = Regex.Match(item, @"^(.*)\s+as\s+([\w\[\]-]+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                var expression = alias.Success ? alias.Groups[1].Value.Trim() : item;
                var name = alias.Success ? alias.Groups[2].Value : expression.Split('.').Last();
                DataColumn source;
                if (Regex.IsMatch(expression, $"^{Path}$"))
                {
                    source = work.Columns[this.PathColumn(table, work, expression, false)];
                }
                else
                {
                    source = work.Columns.Add("e" + work.Columns.Count, typeof(object), Rewrite(expression, false));
                }
                result.Columns.Add(name.Trim('[', ']'), source.DataType);
                sources.Add(source);
            }
            foreach (var row in selected)
            {
                result.Rows.Add(sources.Select(s => row[s]).ToArray());
            }
            return result;
        }

        /// <summary>
        /// Sets each of the comma-separated <paramref name="columns"/> to the value of the expression
        /// at the same position in <paramref name="values"/>, on the rows that <paramref name="where"/>
        /// selects, and saves.
        /// </summary>
        public void Update(string className, string columns, string values, string where)
        {
            var names = SplitTopLevel(columns);
            var result = this.Query(className, values, where, out var rows);
            for (var r = 0; r < rows.Length; r++)
            {
                for (var c = 0; c < names.Length; c++)
                {
                    rows[r][names[c]] = result.Rows[r][c];
                }
            }
            this.Save();
        }

        /// <summary>
        /// Writes the fragments of an object's data set into the store, by their ID, and saves.
        /// </summary>
        public void Write(DataSet objectData)
        {
            foreach (DataTable table in objectData.Tables)
            {
                var target = this.Data.Tables[table.TableName];
                foreach (DataRow row in table.Rows)
                {
                    var existing = target.Rows.Cast<DataRow>().FirstOrDefault(r => r.Field<Guid>("ID") == row.Field<Guid>("ID"));
                    if (existing == null)
                    {
                        target.ImportRow(row);
                    }
                    else
                    {
                        existing.ItemArray = row.ItemArray;
                    }
                }
            }
            this.Save();
        }

        private void Save()
        {
            this.Data.AcceptChanges();
            this.Data.WriteXml(this.dataFile, XmlWriteMode.WriteSchema);
        }

        private static string[] SplitTopLevel(string text)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            var quoted = false;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                quoted ^= c == '\'';
                if (!quoted)
                {
                    depth += c == '(' ? 1 : c == ')' ? -1 : 0;
                    if (c == ',' && depth == 0)
                    {
                        parts.Add(text.Substring(start, i - start).Trim());
                        start = i + 1;
                    }
                }
            }
            parts.Add(text.Substring(start).Trim());
            return parts.ToArray();
        }

        // Adds a column with the path's value for each row of the class to the work table, once.
        private string PathColumn(DataTable table, DataTable work, string path, bool asText)
        {
            var key = (asText ? "text:" : "value:") + path;
            var column = work.Columns.Cast<DataColumn>().FirstOrDefault(c => c.Caption == key);
            if (column != null)
            {
                return column.ColumnName;
            }
            DataRow unused = null;
            var type = this.Walk(table, path, ref unused).DataType;
            column = work.Columns.Add("p" + work.Columns.Count, asText && type == typeof(Guid) ? typeof(string) : type);
            column.Caption = key;
            for (var i = 0; i < table.Rows.Count; i++)
            {
                var row = table.Rows[i];
                var source = this.Walk(table, path, ref row);
                work.Rows[i][column] = row == null || row.IsNull(source) ? DBNull.Value : asText ? row[source].ToString() : row[source];
            }
            return column.ColumnName;
        }

        // Follows the path's segments from the table's schema and, where given, from the row.
        private DataColumn Walk(DataTable table, string path, ref DataRow row)
        {
            var segments = path.Split('.');
            for (var i = 0; ; i++)
            {
                var other = Regex.Match(segments[i], @"^T\((\w+)\)$");
                if (other.Success)
                {
                    var objectId = row?[ObjectIdColumn];
                    table = this.Data.Tables[other.Groups[1].Value] ?? throw new ArgumentException($"Unknown class in '{path}'");
                    row = row == null ? null : table.Rows.Cast<DataRow>().FirstOrDefault(r => r[ObjectIdColumn].Equals(objectId));
                    continue;
                }
                var column = table.Columns[segments[i].Trim('[', ']')] ?? throw new ArgumentException($"The class '{table.TableName}' has no attribute '{segments[i]}'");
                if (i == segments.Length - 1)
                {
                    return column;
                }
                var relation = table.ParentRelations.Cast<DataRelation>().FirstOrDefault(r => r.ChildColumns[0] == column)
                    ?? throw new ArgumentException($"'{segments[i]}' of '{table.TableName}' is no reference");
                row = row?.GetParentRow(relation);
                table = relation.ParentTable;
            }
        }
    }
}

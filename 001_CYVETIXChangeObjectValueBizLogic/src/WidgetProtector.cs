namespace CYVETIX.ChangeObjectValue.BizLogic
{
    using CYVETIX.ChangeObjectValue.BizLogic.Extensions;
    using Matrix42.Common.Json;
    using Matrix42.Persistence.Contracts;
    using Matrix42.Pandora.Contracts.ContentWidget.Layout;
    using System;
    using System.Data;
    using System.Linq;

    /// <summary>
    /// Class to deal with cleaning up of an Wizard ObjectBroker instance
    /// </summary>
    internal class WidgetProtector
    {
        private readonly IDbProvider dbProvider;

        /// <summary>
        /// Create a new WidgetProtector instance.
        /// For internal use only.
        /// </summary>
        internal WidgetProtector(IDbProvider dbProvider)
        {
            this.dbProvider = dbProvider;
        }

        /// <summary>
        /// Protects the given <paramref name="widgetId"/> with the given <paramref name="paths"/>,
        /// removing dependencies from the defined Wizard logic pages
        /// </summary>
        /// <param name="widgetId">Id of the Wizard to clean up</param>
        /// <param name="paths">Paths to remove</param>
        public void Protect(Guid widgetId, params string[] paths)
        {
            this.Protect(new Guid[] { widgetId }, paths);
        }

        /// <summary>
        /// Protects the given <paramref name="widgetIds"/> with the given <paramref name="paths"/>,
        /// removing dependencies from the defined Wizard logic pages
        /// </summary>
        /// <param name="widgetIds">Ids of the Wizards to clean up</param>
        /// <param name="paths">Paths to remove</param>
        /// <exception cref="NullReferenceException">
        /// <paramref name="widgetIds"/> and <paramref name="paths"/> may not be null.
        /// </exception>
        public void Protect(Guid[] widgetIds, params string[] paths)
        {
            if (widgetIds == null)
            {
                throw new NullReferenceException($"{nameof(widgetIds)} may not be null.");
            }
            if (paths == null)
            {
                throw new NullReferenceException($"{nameof(paths)} may not be null.");
            }

            // An empty widgetIds array does nothing.
            foreach (var widgetId in widgetIds)
            {
                this.ClearTemplateCustoms(widgetId, paths);
                this.ClearWidgetTemplate(widgetId, paths);
            }
        }

        /// <summary>
        /// Clear all customized templates from the Wizard.
        /// A Customized template is created when a templates is changed after installation.
        /// </summary>
        /// <param name="widgetObjectId">Id of the Wizard to clean up</param>
        /// <param name="paths">paths to remove from the Wizard datamodel</param>
        private void ClearTemplateCustoms(Guid widgetObjectId, string[] paths)
        {
            // Only customizations with PartnerCustomization = 0 are read.
            var templateCustomRows = this.dbProvider.GetData(
                "PDRContentWidgetTemplateCustom",
                "DataModelExtentionDiff as templateDiff, ID as ID",
                $"T(PDRContentWidgetTemplateClassBase).ContentWidget.[Expression-ObjectID] = '{widgetObjectId}' AND PartnerCustomization = 0");

            foreach (DataRow row in templateCustomRows.Rows)
            {
                // Null, DBNull and non-string diffs are skipped.
                if (!(row["templateDiff"] is string templateDiff))
                {
                    continue;
                }
                // TryGetClearedJson returns true whenever the diff has changes, so such rows are
                // rewritten even when no entry matched a path.
                if (TryGetClearedJson(templateDiff, paths, out var clearedJson))
                {
                    // Single quotes are doubled to embed the JSON in the literal, so it's becomes
                    // 'it''s'.
                    this.dbProvider.Update(
                        "PDRContentWidgetTemplateCustom",
                        "DataModelExtentionDiff",
                        $"'{clearedJson.Replace("'", "''")}' as templateDiff",
                        $"ID = '{row["ID"]}'");
                }
            }
        }

        /// <summary>
        /// Check if the given json removes any dependencies from given <paramref name="paths"/>.
        /// If that is the case this method will remove all tracked dependencies from the json.
        /// </summary>
        /// <param name="unclearedDiffJson">Serialized json string in which the changes are tracked</param>
        /// <param name="paths">paths for which to remove dependencies</param>
        /// <param name="clearedJson"><paramref name="unclearedDiffJson"/> with all tracked dependencies on <paramref name="paths"/> removed</param>
        /// <returns>true if the diff json was changed. false if the diff did not need to be changed.</returns>
        internal bool TryGetClearedJson(string unclearedDiffJson, string[] paths, out string clearedJson)
        {
            // Stays null whenever the method returns false.
            clearedJson = null;
            if (unclearedDiffJson == null)
            {
                return false;
            }
            var diffDataModelExtentionInfo = unclearedDiffJson.FromJson<DiffDataModelExtentionInfo>();

            var propertiesChangeInfo = new DiffDataModelExtentionChange<DataModelProperty>();
            var sourcesChangeInfo = new DiffDataModelExtentionChange<DataModelSource>();

            if (!diffDataModelExtentionInfo.HasChanges)
            {
                return false;
            }
            // A missing key leaves that section untouched. The ?. operator keeps absent lists null
            // instead of making them empty.
            if (diffDataModelExtentionInfo.Changes.ContainsKey("Properties"))
            {
                // The JSON round trip turns the loosely typed entry into the typed change object.
                propertiesChangeInfo = propertiesChangeInfo.MapFromJson(diffDataModelExtentionInfo.Changes["Properties"].ToJson());
                // Removed holds plain path strings, Added is matched on Path, and Modified on its
                // key.
                propertiesChangeInfo.Removed = propertiesChangeInfo.Removed?.Where(path => path.StartsWithNone(paths)).ToArray();
                propertiesChangeInfo.Added = propertiesChangeInfo.Added?.Where(prop => prop.Path.StartsWithNone(paths)).ToArray();
                propertiesChangeInfo.Modified = propertiesChangeInfo.Modified?.Where(pair => pair.Key.StartsWithNone(paths)).ToDictionary(pair => pair.Key, pair => pair.Value);
                diffDataModelExtentionInfo.Changes["Properties"] = propertiesChangeInfo;
            }

            if (diffDataModelExtentionInfo.Changes.ContainsKey("Sources"))
            {
                sourcesChangeInfo = sourcesChangeInfo.MapFromJson(diffDataModelExtentionInfo.Changes["Sources"].ToJson());
                // Sources are filtered by prefix here, but the template below drops them only on
                // an exact name match.
                sourcesChangeInfo.Removed = sourcesChangeInfo.Removed?.Where(name => name.StartsWithNone(paths)).ToArray();
                sourcesChangeInfo.Added = sourcesChangeInfo.Added?.Where(source => source.Name.StartsWithNone(paths)).ToArray();
                sourcesChangeInfo.Modified = sourcesChangeInfo.Modified?.Where(pair => pair.Key.StartsWithNone(paths)).ToDictionary(pair => pair.Key, pair => pair.Value);
                diffDataModelExtentionInfo.Changes["Sources"] = sourcesChangeInfo;
            }
            clearedJson = diffDataModelExtentionInfo.ToJson();
            return true;
        }

        /// <summary>
        /// Clears the Wizard <see cref="DataModelExtension"/>
        /// </summary>
        /// <param name="widgetObjectId">The Pandora ObjectId you want to clean paths for</param>
        /// <param name="paths">paths to remove from the Wizard datamodel</param>
        private void ClearWidgetTemplate(Guid widgetObjectId, string[] paths)
        {
            var templateRows = this.dbProvider.GetData(
                "PDRContentWidgetClassBase",
                "Template.DataModelExtention as DataModelExtension, Template.ID as ID",
                $"[Expression-ObjectID] = '{widgetObjectId}'");

            // Nothing is done when the widget is not found or the expected columns are absent.
            if (templateRows.Rows.Count == 0 || !templateRows.HasColumns("DataModelExtension", "ID"))
            {
                return;
            }
            var dataModelExtensionJson = templateRows.Rows[0].Field<string>("DataModelExtension");
            if (dataModelExtensionJson == null)
            {
                return;
            }

            var dataModelExtension = dataModelExtensionJson.FromJson<DataModelExtension>();

            // Properties are removed by path prefix, and sources only by exact name. Null
            // Properties or Sources make Where throw ArgumentNullException.
            dataModelExtension.Properties = dataModelExtension.Properties.Where(p => p.Path.StartsWithNone(paths)).ToArray();
            dataModelExtension.Sources = dataModelExtension.Sources.Where(s => s.Name.EqualsNone(paths)).ToArray();

            var updatedDataModelExtension = dataModelExtension.ToJson();
            // Field<Guid> throws InvalidCastException when the template ID is DBNull.
            var templateId = templateRows.Rows[0].Field<Guid>("ID");

            // The template is written back even when no entry was removed.
            this.dbProvider.Update(
                "PDRContentWidgetTemplateClassBase",
                "DataModelExtention",
                $"'{updatedDataModelExtension.Replace("'", "''")}' as DataModelExtention",
                $"ID ='{templateId}'");
        }
    }
}

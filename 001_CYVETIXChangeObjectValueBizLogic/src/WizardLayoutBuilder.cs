/*
 * Loads a wizard object without security checks and turns each row of its change-object-value
 * attribute class into an attribute description. Each attribute's type comes from loading that
 * attribute's column. The attribute names, the fixed "ObjectReferences" name and both endpoint
 * names go to WidgetProtector. Matching properties and data sources are then appended to the data
 * model JSON stored on the wizard's template, and the template is written back. The protection
 * call runs before the template is read. The template is found through the "Template" Guid on the
 * wizard's base-class fragment.
 */
namespace CYVETIX.ChangeObjectValue.BizLogic
{
    using CYVETIX.ChangeObjectValue.Contracts;
    using CYVETIX.ChangeObjectValue.Contracts.DataContracts;
    using CYVETIX.ChangeObjectValue.Contracts.ServiceContracts;
    using EVMETO.ChangeObjectValue.Contracts.DataContracts;
    using Matrix42.Common.Json;
    using Matrix42.Pandora.Contracts.ContentWidget.Layout;
    using Matrix42.Persistence.Contracts;
    using System;
    using System.Data;
    using System.Linq;
    using update4u.SPS.DataLayer;

    /// <summary>
    /// Writes a wizard's configured attributes and the two endpoints into its template's data model.
    /// </summary>
    public class WizardLayoutBuilder : IWizardLayoutBuilder
    {
        private const string ObjectReferences = "ObjectReferences";

        private readonly IDbProvider dbProvider;

        /// <summary>
        /// Create a new WizardLayoutBuilder instance.
        /// </summary>
        public WizardLayoutBuilder(IDbProvider dbProvider)
        {
            this.dbProvider = dbProvider;
        }

        /// <summary>
        /// Replaces the wizard's earlier layout entries with a property for each configured attribute
        /// and for the object references, and a data source for each endpoint.
        /// </summary>
        public void BuildLayout(Guid wizard, string updateEndpoint, string prefillEndpoint)
        {
            var request = new ObjectRequest(ClassAndTypeIDs.PDRContentWidgetTypeWizard, wizard);
            request.IsSecured = update4u.SPS.DataLayer.Security.IsSecured.NotSecured;
            request.Load();
            // One attribute per row of the wizard's attribute class; with no rows only
            // ObjectReferences and the two endpoints are added. ToArray matters because the list
            // is read twice and each element runs a data load for its type.
            var attributes = request.SpsObject.ObjectDataSet.Tables[DataDefinitions.WizardChangeObjectValueClassAttribute]
                .Rows.Cast<DataRow>().Select(this.ToClassAttribute).ToArray();
            // The update endpoint comes first, so its data source is appended before the prefill
            // one.
            var endpoints = new[] { updateEndpoint, prefillEndpoint };

            // Attributes "Owner" and "Cost" with endpoints "Update" and "Prefill" pass the names
            // Owner, Cost, ObjectReferences, Update, Prefill.
            new WidgetProtector(this.dbProvider).Protect(
                wizard,
                attributes.Select(a => a.Name).Concat(new[] { ObjectReferences }).Concat(endpoints).ToArray());

            var template = ObjectBroker.GetObject(
                SPSDataEngineSchemaReader.TypeGetIDFromName(DataDefinitions.ContentWidgetTemplateType),
                request.SpsObject[DataDefinitions.PDRContentWidgetClassBase].Field<Guid>("Template"));
            var templateRow = template[DataDefinitions.ContentWidgetTemplateClassBase];
            // A null DataModelExtention value gives an empty model, and the null checks below turn
            // missing arrays into empty ones, so the concatenations never meet null.
            var dataModel = templateRow.Field<string>("DataModelExtention")?.FromJson<DataModelExtension>() ?? new DataModelExtension();
            // Existing properties are kept and the new ones are appended after them; nothing here
            // checks for a path that is already present.
            dataModel.Properties = (dataModel.Properties ?? new DataModelProperty[0])
                .Concat(attributes.Select(a => new DataModelProperty { Path = a.Name, Type = a.Type }))
                .Concat(new[] { new DataModelProperty { Path = ObjectReferences } })
                .ToArray();
            // Each source path is the controller route, a "/", then the endpoint name, so "Update"
            // gives the route followed by "/Update".
            dataModel.Sources = (dataModel.Sources ?? new DataModelSource[0])
                .Concat(endpoints.Select(e => new DataModelSource { Name = e, Path = ControllerRoutes.ChangeObjectValueController + "/" + e }))
                .ToArray();
            // The JSON goes back into the same column it was read from, and Update then writes the
            // whole template object to the store.
            templateRow["DataModelExtention"] = dataModel.ToJson();
            template.Update();
        }

        /// <summary>
        /// Type is the CLR type name, such as "String" or "Guid", of the column loaded with an
        /// empty where clause; an unknown class name throws in ClassGetIDFromName.
        /// </summary>
        private ChangeObjectValueClassAttribute ToClassAttribute(DataRow row)
        {
            var value = AttributeValue.FromDataRow(row);
            return new ChangeObjectValueClassAttribute
            {
                AttributeName = value.AttributeName,
                ClassName = value.ClassName,
                Name = value.Name,
                PrefillASQL = value.PrefillASQL,
                PrefillValue = value.PrefillValue,
                UpdateNull = value.UpdateNull,

                // the data layer gives the attribute's type with the column it loads
                Type = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName(value.ClassName), value.AttributeName, string.Empty)
                    .Columns[0].DataType.Name,
            };
        }
    }
}

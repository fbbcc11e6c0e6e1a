namespace CYVETIX.ChangeObjectValue.Contracts
{
    public static class DataDefinitions
    {
        public const string PDRContentWidgetClassBase = "PDRContentWidgetClassBase";
        /// <summary>
        /// Has the same value as CYVETIXWizardChangeObjectValueClassBase, so changing one without
        /// the other splits lookups.
        /// </summary>
        public const string WizardChangeObjectValueClassBase = "CYVETIXWizardChangeObjectValueClassBase";
        public const string ContentWidgetTemplateClassBase = "PDRContentWidgetTemplateClassBase";
        public const string ContentWidgetTemplateCustom = "PDRContentWidgetTemplateCustom";
        public const string ContentWidgetTemplateType = "PDRContentWidgetTemplateType";
        /// <summary>
        /// Has the same value as CYVETIXWizardChangeObjectValueClassAttribute.
        /// </summary>
        public const string WizardChangeObjectValueClassAttribute = "CYVETIXWizardChangeObjectValueClassAttribute";
        /// <summary>
        /// The same names are resolved to IDs in ClassAndTypeIDs, so a rename must be made in both
        /// files.
        /// </summary>
        public const string SchemaVersion = "SchemaVersion";
        public const string ContentWidgetTypeWizard = "PDRContentWidgetTypeWizard";
        // CYVETIX-prefixed internal names
        public const string CYVETIXWizardChangeObjectValueClassAttribute = "CYVETIXWizardChangeObjectValueClassAttribute";
        public const string CYVETIXWizardChangeObjectValueClassBase = "CYVETIXWizardChangeObjectValueClassBase";
        public const string PDRActionClassBase = "PDRActionClassBase";
    }
}

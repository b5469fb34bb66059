namespace UFRecipeEditor.Properties
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("UFRecipeEditor.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }

            set
            {
                resourceCulture = value;
            }
        }

        public static string ConfirmRemove
        {
            get
            {
                return ResourceManager.GetString("ConfirmRemove", resourceCulture);
            }
        }

        public static string CRDescription
        {
            get
            {
                return ResourceManager.GetString("CRDescription", resourceCulture);
            }
        }

        public static string CRGroupDescription
        {
            get
            {
                return ResourceManager.GetString("CRGroupDescription", resourceCulture);
            }
        }

        public static string CRTagDataValue
        {
            get
            {
                return ResourceManager.GetString("CRTagDataValue", resourceCulture);
            }
        }

        public static string CRTagIODataValue
        {
            get
            {
                return ResourceManager.GetString("CRTagIODataValue", resourceCulture);
            }
        }

        public static string CRTagRecipeDelete
        {
            get
            {
                return ResourceManager.GetString("CRTagRecipeDelete", resourceCulture);
            }
        }

        public static string CRTagRecipeIndex
        {
            get
            {
                return ResourceManager.GetString("CRTagRecipeIndex", resourceCulture);
            }
        }

        public static string CRTagRecipeList
        {
            get
            {
                return ResourceManager.GetString("CRTagRecipeList", resourceCulture);
            }
        }

        public static string CRTagRecipeLoad
        {
            get
            {
                return ResourceManager.GetString("CRTagRecipeLoad", resourceCulture);
            }
        }

        public static string CRTagRecipeRead
        {
            get
            {
                return ResourceManager.GetString("CRTagRecipeRead", resourceCulture);
            }
        }

        public static string CRTagRecipeSave
        {
            get
            {
                return ResourceManager.GetString("CRTagRecipeSave", resourceCulture);
            }
        }

        public static string CRTagRecipeState
        {
            get
            {
                return ResourceManager.GetString("CRTagRecipeState", resourceCulture);
            }
        }

        public static string CRTagRecipeWrite
        {
            get
            {
                return ResourceManager.GetString("CRTagRecipeWrite", resourceCulture);
            }
        }

        public static string CRUnitName
        {
            get
            {
                return ResourceManager.GetString("CRUnitName", resourceCulture);
            }
        }

        public static string CsvEmptySeparator
        {
            get
            {
                return ResourceManager.GetString("CsvEmptySeparator", resourceCulture);
            }
        }

        public static string CsvExportErrorOnWriting
        {
            get
            {
                return ResourceManager.GetString("CsvExportErrorOnWriting", resourceCulture);
            }
        }

        public static string CsvExportFailed
        {
            get
            {
                return ResourceManager.GetString("CsvExportFailed", resourceCulture);
            }
        }

        public static string CsvExportStarted
        {
            get
            {
                return ResourceManager.GetString("CsvExportStarted", resourceCulture);
            }
        }

        public static string CsvExportTerminated
        {
            get
            {
                return ResourceManager.GetString("CsvExportTerminated", resourceCulture);
            }
        }

        public static string CsvImportAskForClean
        {
            get
            {
                return ResourceManager.GetString("CsvImportAskForClean", resourceCulture);
            }
        }

        public static string CsvImportDataValueNameNotMatch
        {
            get
            {
                return ResourceManager.GetString("CsvImportDataValueNameNotMatch", resourceCulture);
            }
        }

        public static string CsvImportFailed
        {
            get
            {
                return ResourceManager.GetString("CsvImportFailed", resourceCulture);
            }
        }

        public static string CsvImportGroupNameNotMatch
        {
            get
            {
                return ResourceManager.GetString("CsvImportGroupNameNotMatch", resourceCulture);
            }
        }

        public static string CsvImportInvalidRecord
        {
            get
            {
                return ResourceManager.GetString("CsvImportInvalidRecord", resourceCulture);
            }
        }

        public static string CsvImportRecipeNameNotMatch
        {
            get
            {
                return ResourceManager.GetString("CsvImportRecipeNameNotMatch", resourceCulture);
            }
        }

        public static string CsvImportSkipDuplicateDataValue
        {
            get
            {
                return ResourceManager.GetString("CsvImportSkipDuplicateDataValue", resourceCulture);
            }
        }

        public static string CsvImportSkipDuplicateGroup
        {
            get
            {
                return ResourceManager.GetString("CsvImportSkipDuplicateGroup", resourceCulture);
            }
        }

        public static string CsvImportStarted
        {
            get
            {
                return ResourceManager.GetString("CsvImportStarted", resourceCulture);
            }
        }

        public static string CsvImportTagNotFound
        {
            get
            {
                return ResourceManager.GetString("CsvImportTagNotFound", resourceCulture);
            }
        }

        public static string CsvImportTerminated
        {
            get
            {
                return ResourceManager.GetString("CsvImportTerminated", resourceCulture);
            }
        }

        public static string CsvImportUnknownRecordType
        {
            get
            {
                return ResourceManager.GetString("CsvImportUnknownRecordType", resourceCulture);
            }
        }

        public static string CsvInvalidSeparator
        {
            get
            {
                return ResourceManager.GetString("CsvInvalidSeparator", resourceCulture);
            }
        }

        public static string CsvReservedSeparator
        {
            get
            {
                return ResourceManager.GetString("CsvReservedSeparator", resourceCulture);
            }
        }

        public static string CsvTooLongSeparator
        {
            get
            {
                return ResourceManager.GetString("CsvTooLongSeparator", resourceCulture);
            }
        }

        public static string DataValueOrderId
        {
            get
            {
                return ResourceManager.GetString("DataValueOrderId", resourceCulture);
            }
        }

        public static string DocNotFound
        {
            get
            {
                return ResourceManager.GetString("DocNotFound", resourceCulture);
            }
        }

        public static string EnumStringsTitle
        {
            get
            {
                return ResourceManager.GetString("EnumStringsTitle", resourceCulture);
            }
        }

        public static string GeneralSettings
        {
            get
            {
                return ResourceManager.GetString("GeneralSettings", resourceCulture);
            }
        }

        public static string GroupNotEmpty
        {
            get
            {
                return ResourceManager.GetString("GroupNotEmpty", resourceCulture);
            }
        }

        public static string ImportExportCsvFilter
        {
            get
            {
                return ResourceManager.GetString("ImportExportCsvFilter", resourceCulture);
            }
        }

        public static string ImportExportDialogActionType
        {
            get
            {
                return ResourceManager.GetString("ImportExportDialogActionType", resourceCulture);
            }
        }

        public static string ImportExportDialogActionTypeClean
        {
            get
            {
                return ResourceManager.GetString("ImportExportDialogActionTypeClean", resourceCulture);
            }
        }

        public static string ImportExportDialogActionTypeMerge
        {
            get
            {
                return ResourceManager.GetString("ImportExportDialogActionTypeMerge", resourceCulture);
            }
        }

        public static string ImportExportDialogActionTypeSkip
        {
            get
            {
                return ResourceManager.GetString("ImportExportDialogActionTypeSkip", resourceCulture);
            }
        }

        public static string ImportExportDialogCloseCommand
        {
            get
            {
                return ResourceManager.GetString("ImportExportDialogCloseCommand", resourceCulture);
            }
        }

        public static string ImportExportDialogCsvFile
        {
            get
            {
                return ResourceManager.GetString("ImportExportDialogCsvFile", resourceCulture);
            }
        }

        public static string ImportExportDialogExportCommand
        {
            get
            {
                return ResourceManager.GetString("ImportExportDialogExportCommand", resourceCulture);
            }
        }

        public static string ImportExportDialogImportCommand
        {
            get
            {
                return ResourceManager.GetString("ImportExportDialogImportCommand", resourceCulture);
            }
        }

        public static string ImportExportDialogSeparatorChar
        {
            get
            {
                return ResourceManager.GetString("ImportExportDialogSeparatorChar", resourceCulture);
            }
        }

        public static string ImportExportDialogTitle
        {
            get
            {
                return ResourceManager.GetString("ImportExportDialogTitle", resourceCulture);
            }
        }

        public static string ImportExportDialogTrace
        {
            get
            {
                return ResourceManager.GetString("ImportExportDialogTrace", resourceCulture);
            }
        }

        public static string NewDataValueDefinitionDataType
        {
            get
            {
                return ResourceManager.GetString("NewDataValueDefinitionDataType", resourceCulture);
            }
        }

        public static string NewDataValueDefinitionDefaultValue
        {
            get
            {
                return ResourceManager.GetString("NewDataValueDefinitionDefaultValue", resourceCulture);
            }
        }

        public static string NewDataValueDefinitionDescription
        {
            get
            {
                return ResourceManager.GetString("NewDataValueDefinitionDescription", resourceCulture);
            }
        }

        public static string NewDataValueDefinitionName
        {
            get
            {
                return ResourceManager.GetString("NewDataValueDefinitionName", resourceCulture);
            }
        }

        public static string NewDataValueDefinitionNullable
        {
            get
            {
                return ResourceManager.GetString("NewDataValueDefinitionNullable", resourceCulture);
            }
        }

        public static string NewDataValueDefinitionTagDataValue
        {
            get
            {
                return ResourceManager.GetString("NewDataValueDefinitionTagDataValue", resourceCulture);
            }
        }

        public static string NewDataValueDefinitionTagIODataValue
        {
            get
            {
                return ResourceManager.GetString("NewDataValueDefinitionTagIODataValue", resourceCulture);
            }
        }

        public static string NewDataValueDefinitionTagRecipeDelete
        {
            get
            {
                return ResourceManager.GetString("NewDataValueDefinitionTagRecipeDelete", resourceCulture);
            }
        }

        public static string NewDataValueDefinitionTagRecipeIndex
        {
            get
            {
                return ResourceManager.GetString("NewDataValueDefinitionTagRecipeIndex", resourceCulture);
            }
        }

        public static string NewDataValueDefinitionTagRecipeList
        {
            get
            {
                return ResourceManager.GetString("NewDataValueDefinitionTagRecipeList", resourceCulture);
            }
        }

        public static string NewDataValueDefinitionTagRecipeLoad
        {
            get
            {
                return ResourceManager.GetString("NewDataValueDefinitionTagRecipeLoad", resourceCulture);
            }
        }

        public static string NewDataValueDefinitionTagRecipeRead
        {
            get
            {
                return ResourceManager.GetString("NewDataValueDefinitionTagRecipeRead", resourceCulture);
            }
        }

        public static string NewDataValueDefinitionTagRecipeSave
        {
            get
            {
                return ResourceManager.GetString("NewDataValueDefinitionTagRecipeSave", resourceCulture);
            }
        }

        public static string NewDataValueDefinitionTagRecipeState
        {
            get
            {
                return ResourceManager.GetString("NewDataValueDefinitionTagRecipeState", resourceCulture);
            }
        }

        public static string NewDataValueDefinitionTagRecipeWrite
        {
            get
            {
                return ResourceManager.GetString("NewDataValueDefinitionTagRecipeWrite", resourceCulture);
            }
        }

        public static string NewDataValueDefinitionTitle
        {
            get
            {
                return ResourceManager.GetString("NewDataValueDefinitionTitle", resourceCulture);
            }
        }

        public static string NewGroupDefinitionDescription
        {
            get
            {
                return ResourceManager.GetString("NewGroupDefinitionDescription", resourceCulture);
            }
        }

        public static string NewGroupDefinitionName
        {
            get
            {
                return ResourceManager.GetString("NewGroupDefinitionName", resourceCulture);
            }
        }

        public static string NewGroupDefinitionTitle
        {
            get
            {
                return ResourceManager.GetString("NewGroupDefinitionTitle", resourceCulture);
            }
        }

        public static string NewRecipeDefinitionConnectionString
        {
            get
            {
                return ResourceManager.GetString("NewRecipeDefinitionConnectionString", resourceCulture);
            }
        }

        public static string NewRecipeDefinitionDescription
        {
            get
            {
                return ResourceManager.GetString("NewRecipeDefinitionDescription", resourceCulture);
            }
        }

        public static string NewRecipeDefinitionDynamicEditorTitle
        {
            get
            {
                return ResourceManager.GetString("NewRecipeDefinitionDynamicEditorTitle", resourceCulture);
            }
        }

        public static string NewRecipeDefinitionDynamicSettings
        {
            get
            {
                return ResourceManager.GetString("NewRecipeDefinitionDynamicSettings", resourceCulture);
            }
        }

        public static string NewRecipeDefinitionMaxLength
        {
            get
            {
                return ResourceManager.GetString("NewRecipeDefinitionMaxLength", resourceCulture);
            }
        }

        public static string NewRecipeDefinitionRecipeName
        {
            get
            {
                return ResourceManager.GetString("NewRecipeDefinitionRecipeName", resourceCulture);
            }
        }

        public static string NewRecipeDefinitionTitle
        {
            get
            {
                return ResourceManager.GetString("NewRecipeDefinitionTitle", resourceCulture);
            }
        }

        public static string NoRecipeLicense
        {
            get
            {
                return ResourceManager.GetString("NoRecipeLicense", resourceCulture);
            }
        }

        public static string RecipeAskCreateDatabase
        {
            get
            {
                return ResourceManager.GetString("RecipeAskCreateDatabase", resourceCulture);
            }
        }

        public static string RecipeAskResetLayout
        {
            get
            {
                return ResourceManager.GetString("RecipeAskResetLayout", resourceCulture);
            }
        }

        public static string RecipeAskSaveChanges
        {
            get
            {
                return ResourceManager.GetString("RecipeAskSaveChanges", resourceCulture);
            }
        }

        public static string RecipeChangeStateEventLog
        {
            get
            {
                return ResourceManager.GetString("RecipeChangeStateEventLog", resourceCulture);
            }
        }

        public static string RecipeConfiguration
        {
            get
            {
                return ResourceManager.GetString("RecipeConfiguration", resourceCulture);
            }
        }

        public static string RecipeEditorRibbonExecution
        {
            get
            {
                return ResourceManager.GetString("RecipeEditorRibbonExecution", resourceCulture);
            }
        }

        public static string RecipeEditorRibbonHeader
        {
            get
            {
                return ResourceManager.GetString("RecipeEditorRibbonHeader", resourceCulture);
            }
        }

        public static string RecipeEditorRibbonSynchronizations
        {
            get
            {
                return ResourceManager.GetString("RecipeEditorRibbonSynchronizations", resourceCulture);
            }
        }

        public static string RecipeEditorRibbonTitle
        {
            get
            {
                return ResourceManager.GetString("RecipeEditorRibbonTitle", resourceCulture);
            }
        }

        public static string RecipeErrorStateEntered
        {
            get
            {
                return ResourceManager.GetString("RecipeErrorStateEntered", resourceCulture);
            }
        }

        public static string RecipeErrorStateExited
        {
            get
            {
                return ResourceManager.GetString("RecipeErrorStateExited", resourceCulture);
            }
        }

        public static string RecipeLayoutView
        {
            get
            {
                return ResourceManager.GetString("RecipeLayoutView", resourceCulture);
            }
        }

        public static string RecipeNotEmpty
        {
            get
            {
                return ResourceManager.GetString("RecipeNotEmpty", resourceCulture);
            }
        }

        public static string RecipeRebuildWarning
        {
            get
            {
                return ResourceManager.GetString("RecipeRebuildWarning", resourceCulture);
            }
        }

        public static string RecipeTreeView
        {
            get
            {
                return ResourceManager.GetString("RecipeTreeView", resourceCulture);
            }
        }

        public static string RefrencedBy
        {
            get
            {
                return ResourceManager.GetString("RefrencedBy", resourceCulture);
            }
        }

        public static string SaveDoc
        {
            get
            {
                return ResourceManager.GetString("SaveDoc", resourceCulture);
            }
        }

        public static string SelectStringEditor
        {
            get
            {
                return ResourceManager.GetString("SelectStringEditor", resourceCulture);
            }
        }

        public static string ServiceManagerStartFailed
        {
            get
            {
                return ResourceManager.GetString("ServiceManagerStartFailed", resourceCulture);
            }
        }

        public static string TypeTitle
        {
            get
            {
                return ResourceManager.GetString("TypeTitle", resourceCulture);
            }
        }

        public static string UtilitiesRibbonHeader
        {
            get
            {
                return ResourceManager.GetString("UtilitiesRibbonHeader", resourceCulture);
            }
        }
    }
}

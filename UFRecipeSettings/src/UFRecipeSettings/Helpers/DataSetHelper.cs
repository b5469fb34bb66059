using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DataReader.Extensions;
using Opc.Ua;
using UFRecipeSettings.UFRecipeModel;
using UFUAModel.Extensions;

namespace UFRecipeSettings.Helpers
{
    /// <summary>
    /// The names of a recipe's tables and columns, and its values in a recipe data set. The
    /// recipe's table and its name column are named after the recipe ("Mix"), a group's table
    /// after the recipe and the group ("Mix_Speed"); a value's column after the value; every
    /// table is keyed by the same Guid column, one row per stored recipe.
    /// </summary>
    public static class DataSetHelper
    {
        /// <summary>A group's table name: the recipe's name and the group's.</summary>
        public const string GroupTableNameFormat = "{0}_{1}";

        /// <summary>The key column's name: the recipe's name and "_ID".</summary>
        public const string PrimaryKeyNameFormat = "{0}_ID";

        public static string TableName(this object entity)
        {
            if (entity is UFGroupEntity group)
                return string.Format(GroupTableNameFormat, group.UFRecipeAss.RecipeName, group.Name);
            if (entity is UFDataValueEntity dataValue)
                return dataValue.UFGroupAss != null ? TableName(dataValue.UFGroupAss) : TableName(dataValue.UFRecipeAss);
            return ((UFRecipeEntity)entity).RecipeName;
        }

        public static string ColumnName(this object entity)
        {
            return entity is UFDataValueEntity dataValue ? dataValue.DataValueName : ((UFRecipeEntity)entity).RecipeName;
        }

        public static string PrimaryKeyName(this object entity)
        {
            UFRecipeEntity recipe = entity as UFRecipeEntity ?? (entity as UFGroupEntity)?.UFRecipeAss ?? ((UFDataValueEntity)entity).UFRecipeAss;
            return string.Format(PrimaryKeyNameFormat, recipe.RecipeName);
        }

        public static Type PrimaryKeyType(object entity) => typeof(Guid);

        public static string CreationDateTimeColumnName(UFRecipeEntity recipe) => "CreationDateTime";

        public static string ActivationDateTimeColumnName(UFRecipeEntity recipe) => "ActivationDateTime";

        /// <summary>
        /// The stored values of the data values in the row of the recipe key, in list order; with
        /// convert (a method's arguments), each as its data type (a missing value as its default).
        /// </summary>
        public static VariantCollection GetDBValues(List<UFDataValueEntity> dataValues, DataSet dataSet, Guid key, bool convert)
        {
            var values = new VariantCollection();
            foreach (UFDataValueEntity dataValue in dataValues)
            {
                DataRow row = dataSet.Tables[TableName(dataValue)].Rows.Find(key);
                object value = row == null || row.IsNull(ColumnName(dataValue)) ? null : row[ColumnName(dataValue)];
                if (convert)
                    value = (value ?? dataValue.DefaultValue).ChangeType(dataValue.DataType.ToNetType(), true);
                values.Add(new Variant(value));
            }
            return values;
        }

        /// <summary>
        /// Stores the values read (in list order) in the rows the tables' default views show, the
        /// recipe's row; with convert, each as its column's type.
        /// </summary>
        public static void SetDBValues(List<UFDataValueEntity> dataValues, DataSet dataSet, IList<Variant> values, bool convert)
        {
            for (int i = 0; i < dataValues.Count && values != null && i < values.Count; i++)
            {
                DataTable table = dataSet.Tables[TableName(dataValues[i])];
                DataColumn column = table.Columns[ColumnName(dataValues[i])];
                table.DefaultView[0].Row[column] = convert ? values[i].Value.ChangeType(column.DataType, false) : values[i].Value ?? DBNull.Value;
            }
        }
    }
}

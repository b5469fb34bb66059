using System;
using System.Collections.Generic;
using Opc.Ua.Utilities;
using OPCUAViewModel;

namespace UFRecipeExecutionContext
{
    /// <summary>
    /// One command for a recipe executer: what to do, on which recipe (Index, the recipe's
    /// name), how long a synchronous caller waits (Timeout, ms), and what the command carries:
    /// the tag values to save (by data value id; null until they are collected), the CSV file of
    /// an export or import, the read tag of a ReadAndLoad.
    /// </summary>
    public class RecipeExecutionContext
    {
        public RecipeCommandType CommandType { get; set; }

        public string Index { get; set; }

        public int Timeout { get; set; }

        public bool IsSynchro { get; set; }

        public string FilePathName { get; set; }

        public Dictionary<Guid, WrappedDataValue> Values { get; set; }

        public MonitoredItemViewModel RecipeRead { get; set; }

        public string RecipeReadDataType { get; set; }
    }
}

/*
 * Adapts an SPA grid to ISummaryItemsOwner so summary definitions become grid column summaries.
 * Field names come from the grid's columns. SetItems converts items made by CreateItem into
 * SpaGridColumnSummary entries, which GetSummaryItems then returns. Caption and item lookups throw
 * NotSupportedException, and field types are reported as null.
 */
using DevExpress.Data;
using DevExpress.Data.Summary;
using DevExpress.ExpressApp.Spa.Model;
using DevExpress.ExpressApp.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using DevExtremeModel = DevExpress.ExpressApp.Spa.Model;
namespace DevExpress.ExpressApp.Spa.Utils {
    public class SpaSummaryHelper : ISummaryItemsOwner {
		public Grid grid { get; set; }

		/// <summary>
		/// Message for the members that throw NotSupportedException; it names the interface.
		/// </summary>
		string notSupportedExceptionMessage = String.Format("The method is not implemented in the interface: {0}", typeof(ISummaryItemsOwner).ToString());

        public SpaSummaryHelper(Grid spaGrid) {
            grid = spaGrid;
        }

        public ISummaryItem CreateItem(String fieldName, SummaryItemType summaryType) {
            return new SummaryItemImpl(fieldName, summaryType);
        }

        private List<SpaGridColumnSummary> summaryItems;
        /// <summary>
        /// Null until SetItems runs; each SetItems call replaces the list.
        /// </summary>
        public List<SpaGridColumnSummary> GetSummaryItems() {
            return summaryItems;
        }

        public String GetCaptionByFieldName(String fieldName) {
            throw new NotSupportedException(notSupportedExceptionMessage);
        }

        public List<String> GetFieldNames() {
            List<String> result = new List<String>();
            foreach(var item in grid.Columns) {
                result.Add(item.DataField);
            }
            return result;
        }

        public List<ISummaryItem> GetItems() {
            throw new NotSupportedException(notSupportedExceptionMessage);
        }

        public Type GetTypeByFieldName(String fieldName) {
            return null;
        }

        public void SetItems(List<ISummaryItem> items) {
            summaryItems = new List<SpaGridColumnSummary>();

            // Each item must be a SummaryItemImpl, as CreateItem returns; the foreach cast throws
            // for other types. None entries are skipped. Example: Sum on field Amount becomes
            // column Amount, type sum, id Amount_sum.
            foreach(SummaryItemImpl item in items) {
                if(item.SummaryType != SummaryItemType.None) {
                    var sumType = GetSummaryType(item.SummaryType);
                    summaryItems.Add(new SpaGridColumnSummary() {
                        Column = item.FieldName,
                        SummaryType = sumType,
                        Id = item.FieldName + "_" + sumType
                    });
                }
			}
        }
        /// <summary>
        /// Maps summary kinds to client names; None and any unlisted value give an empty string.
        /// </summary>
        public static string GetSummaryType(SummaryItemType SummaryType) {
            switch(SummaryType) {
                case SummaryItemType.Sum: { return "sum"; }
                case SummaryItemType.Min: { return "min"; }
                case SummaryItemType.Max: { return "max"; }
                case SummaryItemType.Average: { return "avg"; }
                case SummaryItemType.Count: { return "count"; }
                case SummaryItemType.Custom: { return "custom";}
                case SummaryItemType.None: { return string.Empty; }
                default: { return string.Empty; }
            }
        }
	} 
}

/*
 * Converts a DataReaderModel to and from one pipe-delimited string, so that XPO can keep it in a
 * string column. Writing joins seven fields in a fixed order. Reading splits the string on pipes,
 * repairs pieces that were split out of the connection string, and assigns fields by position.
 * Trailing fields that are absent stay unset.
 */
using System;
using System.ComponentModel.DataAnnotations;
using DataReader;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using Utilities;


namespace DataReaders
{
    internal class DataReaderModelConverter : ValueConverter
    {
        public override object ConvertFromStorageType(object c)
        {
            string[] strings;
            var value = c as string;
            if (value != null)
                strings = value.Split('|');
            else
                throw new ArgumentException("Incorrect Format in Data Provider conversion");
            // Seven fields are written, so more pieces come from pipes in the connection string
            // (e.g. |DataDirectory|): they are joined back into it, before the last five fields.
            if (strings.Length > 7)
            {
                // With nine pieces, pieces 1 to 3 (count 9 - 6) are rejoined as the connection.
                // Pieces 4 to 8 then move down into slots 2 to 6, and the array is cut to seven.
                strings[1] = string.Join("|", strings, 1, strings.Length - 6);
                Array.Copy(strings, strings.Length - 5, strings, 2, 5);
                Array.Resize(ref strings, 7);
            }
            
            DataReaderModel model;
            if (strings.Length >= 2)
            {
                model = new DataReaderModel {DataProvider = strings[0], Connection = strings[1]};                
            }
            else
            {
                // An empty stored string splits into a single piece, so it comes back as a blank
                // model instead of throwing.
                return new DataReaderModel();
            }
            if (strings.Length > 2)
                model.DataSourceName = strings[2];
            if (strings.Length > 3)
                model.DataSourceDisplayName = strings[3];
            if (strings.Length > 4)
                model.DataProviderDisplayName = strings[4];
            if (strings.Length > 5)
                model.DataProviderShortDisplayName = strings[5];
            if (strings.Length > 6)
                model.DataProviderDescription = strings[6];

            return model;
        }

        public override object ConvertToStorageType(object c)
        {
            DataReaderModel value = c as DataReaderModel;
            // A null or non-model value is stored as an empty string, and null fields format as
            // empty pieces.
            if (value != null)
                return string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}", value.DataProvider, value.Connection,
                    value.DataSourceName, value.DataSourceDisplayName, value.DataProviderDisplayName,
                    value.DataProviderShortDisplayName, value.DataProviderDescription);
            return string.Empty;

        }

        public override Type StorageType
        {
            get { return typeof (string); }
        }
    }
}

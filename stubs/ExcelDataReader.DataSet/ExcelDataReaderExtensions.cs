// Stand-in for the ExcelDataReader.DataSet extension package, written for this project because no
// registry here serves it: AsDataSet reads every sheet of the served ExcelDataReader into a DataSet.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ExcelDataReader
{
    public class ExcelDataSetConfiguration
    {
        /// <summary>Gives a column the type that all its values share; otherwise every column holds objects.</summary>
        public bool UseColumnDataType { get; set; } = true;
        public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }
    }

    public class ExcelDataTableConfiguration
    {
        /// <summary>Takes the sheet's first row as the column names.</summary>
        public bool UseHeaderRow { get; set; }
    }

    public static class ExcelDataReaderExtensions
    {
        public static DataSet AsDataSet(this IExcelDataReader reader, ExcelDataSetConfiguration configuration = null)
        {
            configuration = configuration ?? new ExcelDataSetConfiguration();
            var dataSet = new DataSet();
            reader.Reset();
            do
            {
                var tableConfiguration = configuration.ConfigureDataTable?.Invoke(reader) ?? new ExcelDataTableConfiguration();
                dataSet.Tables.Add(ReadSheet(reader, tableConfiguration.UseHeaderRow, configuration.UseColumnDataType));
            }
            while (reader.NextResult());
            return dataSet;
        }

        private static DataTable ReadSheet(IExcelDataReader reader, bool useHeaderRow, bool useColumnDataType)
        {
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                for (int i = 0; i < row.Length; i++) row[i] = reader.GetValue(i);
                rows.Add(row);
            }
            // Blank rows count only when a row with data follows them.
            while (rows.Count > 0 && rows[rows.Count - 1].All(value => value == null)) rows.RemoveAt(rows.Count - 1);

            var table = new DataTable(reader.Name);
            int columnCount = rows.Count == 0 ? 0 : rows.Max(row => row.Length);
            object[] header = useHeaderRow && rows.Count > 0 ? rows[0] : null;
            var dataRows = header == null ? rows : rows.Skip(1).ToList();
            for (int i = 0; i < columnCount; i++)
            {
                string name = Convert.ToString(header != null && i < header.Length ? header[i] : null);
                if (string.IsNullOrEmpty(name) || table.Columns.Contains(name)) name = "Column" + i;
                var types = dataRows.Where(row => i < row.Length && row[i] != null).Select(row => row[i].GetType()).Distinct().ToList();
                table.Columns.Add(name, useColumnDataType && types.Count == 1 ? types[0] : typeof(object));
            }
            foreach (var row in dataRows)
                table.Rows.Add(row.Select(value => value ?? DBNull.Value).ToArray());
            return table;
        }
    }
}

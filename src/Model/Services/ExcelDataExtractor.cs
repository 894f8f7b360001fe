/*
 * Loads the seed workbook into in-memory species, tests and profiles. Extract first copies every
 * sheet into row arrays, without the header rows. It then builds species and tests keyed by their
 * first column, attaches each reference value through those keys, and resolves each profile's test
 * codes against the test keys. The three properties stay null until Extract runs, and each call
 * rereads the file and replaces them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ExcelDataReader;

namespace SelriVan.Model.Services
{
    /// <summary>
    /// Reads the seed workbook: sheet 1 species (name), sheet 2 tests (code, name, units, decimals,
    /// group, formula), sheet 3 reference values (test, species, min, max), sheet 4 profiles (code,
    /// name, test codes separated by spaces). The first row of each sheet is its header. A relative
    /// file name is taken from the program's folder.
    /// </summary>
    public class ExcelDataExtractor
    {
        private readonly string _fileName;

        public IEnumerable<Especie> Species { get; private set; }
        public IEnumerable<Tecnica> Tests { get; private set; }
        public IEnumerable<Perfil> Profiles { get; private set; }

        public ExcelDataExtractor(string fileName)
        {
            // An absolute fileName comes back from Path.Combine unchanged.
            _fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }

        public void Extract()
        {
            List<List<object[]>> sheets = new List<List<object[]>>();
            using (var stream = File.OpenRead(_fileName))
            using (var reader = ExcelReaderFactory.CreateOpenXmlReader(stream))
            {
                do
                {
                    var rows = new List<object[]>();
                    // This first Read consumes the header row.
                    reader.Read();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        for (int i = 0; i < row.Length; i++)
                            row[i] = reader.GetValue(i);
                        rows.Add(row);
                    }
                    sheets.Add(rows);
                } while (reader.NextResult());
            }

            // ToDictionary throws on a repeated key or on an empty first cell, which Text turns
            // into null.
            var especies = sheets[0].ToDictionary(r => Text(r[0]), r => new Especie { Nombre = Text(r[0]) });
            // The cast truncates, so 2.7 gives 2 decimals. An empty cell gives 0.
            var tecnicas = sheets[1].ToDictionary(r => Text(r[0]), r => new Tecnica
            {
                Codigo = Text(r[0]),
                Nombre = Text(r[1]),
                Unidades = Text(r[2]),
                Decimales = (int)Number(r[3]),
                Grupo = Text(r[4]),
                Formula = Text(r[5])
            });
            foreach (var r in sheets[2])
            {
                // A name that is not in sheet 1 or 2 throws KeyNotFoundException.
                var tecnica = tecnicas[Text(r[0])];
                tecnica.ValoresReferencia.Add(new ValorReferencia { Tecnica = tecnica, Especie = especies[Text(r[1])], MinValor = Number(r[2]), MaxValor = Number(r[3]) });
            }
            // Codes split on spaces with empty entries dropped, so "A  B" gives tests A and B,
            // which are the same objects as in Tests.
            Profiles = sheets[3].Select(r => new Perfil
            {
                PerfilId = Text(r[0]),
                Nombre = Text(r[1]),
                Tecnicas = Text(r[2]).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(c => tecnicas[c]).ToList()
            }).ToList();
            Species = especies.Values.ToList();
            Tests = tecnicas.Values.ToList();
        }

        private static string Text(object value)
        {
            // Null stays null rather than becoming an empty string.
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static decimal Number(object value)
        {
            // Null gives 0, and text is parsed with the invariant culture, so "1.5" reads as 1.5
            // on any machine.
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }
    }
}

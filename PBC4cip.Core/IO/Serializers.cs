/*
 * Reads ARFF datasets and WEKA cost matrices from text files, and saves and loads whole object
 * graphs with BinaryFormatter. The ARFF reader makes one pass over the lines. Each attribute line
 * before @data adds a feature with the next index, and each later line becomes an instance whose
 * values are parsed by the feature at the same position. Nominal values are stored as the index of
 * their name, numeric ones are parsed in invariant culture, and ? becomes NaN. The cost reader
 * takes the sizes from its first numeric line and fills the matrix row by row from the lines after
 * it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;

namespace PBC4cip.Core.IO
{
    /// <summary>
    /// Reads a dataset in ARFF format.
    /// </summary>
    public class ARFFSerializer
    {
        private static readonly Regex AttributeLine = new Regex(@"^@attribute\s+('[^']*'|""[^""]*""|\S+)\s+(.*)$", RegexOptions.IgnoreCase);

        public List<Instance> Deserialize(string fileName, out InstanceModel model)
        {
            model = new InstanceModel();
            var features = model.Features;
            var instances = new List<Instance>();
            bool data = false;
            // The data flag switches once, at @data, so every attribute line must come before it,
            // because data lines look up their features by position.
            foreach (string rawLine in File.ReadLines(fileName))
            {
                string line = rawLine.Trim();
                // Blank lines and lines starting with % are comments and are skipped in both
                // sections.
                if (line.Length == 0 || line.StartsWith("%"))
                    continue;
                if (data)
                {
                    // Value i is parsed by feature i, so each row needs no more values than there
                    // are attributes.
                    instances.Add(new Instance(SplitValues(line).Select((value, i) => ParseValue(features[i], value)).ToArray()));
                }
                else if (line.StartsWith("@data", StringComparison.OrdinalIgnoreCase))
                {
                    data = true;
                }
                else if (line.StartsWith("@attribute", StringComparison.OrdinalIgnoreCase))
                {
                    Match match = AttributeLine.Match(line);
                    // Group 1 keeps the quotes of a quoted name, so they are trimmed here.
                    string name = match.Groups[1].Value.Trim('\'', '"');
                    string type = match.Groups[2].Value.Trim();
                    // A type starting with { is a nominal list: for example, {bad,good} gives
                    // Values [bad, good] with codes 0 and 1. Any other type is parsed as a number.
                    Feature feature = type.StartsWith("{")
                        ? new NominalFeature { Values = SplitValues(type.Trim('{', '}')).ToArray() }
                        : new Feature();
                    feature.Name = name;
                    // Index is the position among the attributes, which Instance uses to index its
                    // value array.
                    feature.Index = features.Count;
                    features.Add(feature);
                }
            }
            return instances;
        }

        private static double ParseValue(Feature feature, string value)
        {
            // ? is a missing value for any feature and becomes NaN, which items and the split
            // provider leave out.
            if (value == "?")
                return double.NaN;
            var nominal = feature as NominalFeature;
            // The nominal code is the position of the name in the header list, matched exactly,
            // case included.
            if (nominal != null)
                return Array.IndexOf(nominal.Values, value);
            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Splits a comma separated list, taking the quotes off the quoted values.
        /// </summary>
        private static List<string> SplitValues(string text)
        {
            var values = new List<string>();
            var current = new StringBuilder();
            // '\0' means no quote is open; otherwise it holds the quote that will close it, so
            // commas and the other kind of quote inside it are kept as text.
            char quote = '\0';
            foreach (char c in text)
            {
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                    else
                        current.Append(c);
                }
                else if (c == '\'' || c == '"')
                    quote = c;
                else if (c == ',')
                {
                    // The trim runs on the whole token, so spaces are removed around an unquoted
                    // value and also at the edges of a quoted one.
                    values.Add(current.ToString().Trim());
                    current.Clear();
                }
                else
                    current.Append(c);
            }
            // The last value has no comma after it, so it is added after the loop; an empty text
            // gives one empty string.
            values.Add(current.ToString().Trim());
            return values;
        }
    }

    /// <summary>
    /// Reads a cost matrix in WEKA's format: lines that start with % are comments, the first other line holds
    /// the numbers of rows and columns, then one line a row with its costs separated by white space.
    /// </summary>
    public class CostMatrixSerializer
    {
        public CostMatrix Deserialize(string fileName)
        {
            // Non-blank lines not starting with % are split on any white space, which is what the
            // null separator array selects.
            var lines = File.ReadLines(fileName)
                .Where(line => line.Trim().Length > 0 && !line.StartsWith("%"))
                .Select(line => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                    .Select(value => double.Parse(value, CultureInfo.InvariantCulture)).ToArray())
                .ToList();
            // The first line gives rows then columns, for example 2 2 for a 2×2 matrix. Row r of
            // the costs comes from line r + 1, and numbers past the column count are ignored.
            var costs = new double[(int)lines[0][0], (int)lines[0][1]];
            for (int actual = 0; actual < costs.GetLength(0); actual++)
                for (int predicted = 0; predicted < costs.GetLength(1); predicted++)
                    costs[actual, predicted] = lines[actual + 1][predicted];
            return new CostMatrix(costs);
        }
    }

    /// <summary>
    /// Saves and loads objects in binary format.
    /// </summary>
    public static class BinarySerializer
    {
        public static void Serialize(object value, string fileName)
        {
            // File.Create overwrites an existing file; every type in the graph must be marked
            // Serializable, as the features, patterns and items are.
            using (var stream = File.Create(fileName))
                new BinaryFormatter().Serialize(stream, value);
        }

        public static object Deserialize(string fileName)
        {
            // Returns the graph as written; the caller casts it to the type it saved.
            using (var stream = File.OpenRead(fileName))
                return new BinaryFormatter().Deserialize(stream);
        }
    }
}

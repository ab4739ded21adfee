/*
 * Runs the PBC4cip program end to end by invoking its entry point with command-line arguments. The
 * tests capture what it prints and check the files it writes to fresh temporary folders. Parallel
 * runs are turned off for the assembly because Run swaps the process-wide Console.Out.
 * Classification needs a patterns file, so its test trains first into the same folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PBC4cip.Tests
{
    /// <summary>
    /// The jobs of the PBC4cip program, run through its Main on data/.
    /// </summary>
    public class PBC4cipTests
    {
        /// <summary>
        /// The trailing "/" lets callers append file names directly, and CoreTests uses it too.
        /// </summary>
        public static readonly string Data = Path.Combine(AppContext.BaseDirectory, "data") + "/";

        /// <summary>
        /// Runs a program's Main and returns what it printed.
        /// </summary>
        public static string Run(Type programType, params string[] args)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // The args array is wrapped as the single element of the parameter array, which is
                // what Main(string[]) takes. An exception from Main arrives wrapped in a
                // TargetInvocationException.
                programType.Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // Restoring in finally keeps a throwing run from leaving later output captured.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        public static string NewFolder()
        {
            // Each call gives a new, empty folder, so one run never sees another's files.
            return Directory.CreateTempSubdirectory().FullName + "/";
        }

        /// <summary>
        /// The counts of a two-class confusion matrix in a .result, row by row.
        /// </summary>
        public static int[] ConfusionCounts(string result)
        {
            // The pattern matches matrix rows such as " 2 0 | a = bad", with Multiline anchoring ^
            // at each line. The result is flattened as aa, ab, ba, bb, for example { 2, 0, 1, 3 }.
            return Regex.Matches(result, @"^ *(\d+) +(\d+) \| [ab] = ", RegexOptions.Multiline)
                .SelectMany(row => new[] { row.Groups[1].Value, row.Groups[2].Value }).Select(int.Parse).ToArray();
        }

        [Fact]
        public void TrainingWritesThePatternsInBinaryAndCSV()
        {
            string output = NewFolder();
            Run(typeof(PBC4cipActions), "T", Data + "train.arff", output);

            Assert.True(File.Exists(output + "train.patterns"));
            string[] lines = File.ReadAllLines(output + "train.CSV");
            // The header ends with a trailing space.
            Assert.Equal("ID, Description ", lines[0]);
            Assert.True(lines.Length > 100);
            // Each line is numbered from 1 and lists bracketed items, each followed by a space,
            // then two numbers.
            Assert.All(lines.Skip(1).Select((line, i) => (line, i)), row =>
                Assert.Matches("^" + (row.i + 1) + @",(\[[^\]]+\] )+[0-9.]+ [0-9.]+$", row.line));
        }

        [Fact]
        public void ClassificationWritesTheResultOfTheTestingFile()
        {
            string output = NewFolder();
            Run(typeof(PBC4cipActions), "T", Data + "train.arff", output);
            // The arguments are the testing file, the output folder without its trailing slash,
            // the patterns file and the training file.
            Run(typeof(PBC4cipActions), "C", Data + "test.arff", output.TrimEnd('/'), output + "train.patterns", Data + "train.arff");

            string result = File.ReadAllText(output + "test.result");
            Assert.StartsWith("Results for the testing dataset --> test.arff", result);
            Assert.Contains("<-- classified as\n", result);
            // The matrix lines end in \n, while the measure lines end in \r\n.
            Assert.Contains("Measures for the class bad\r\n", result);
            int[] counts = ConfusionCounts(result);
            Assert.Equal(12, counts.Sum());
            double tpRate = (double)counts[0] / (counts[0] + counts[1]), fpRate = (double)counts[2] / (counts[2] + counts[3]);
            // The AUC is expected to be (1 + TPrate − FPrate) / 2, computed from the matrix
            // counts.
            Assert.Contains($"TPrate:{tpRate}\r\nFPrate:{fpRate}\r\nAUC:{(1 + tpRate - fpRate) / 2}\r\n", result);
        }

        [Fact]
        public void WrongArgumentsPrintTheHelpAndMissingFilesTheError()
        {
            string help = Run(typeof(PBC4cipActions));
            Assert.StartsWith("Please, the program uses the following parameters", help);
            Assert.Equal(help, Run(typeof(PBC4cipActions), "/?"));
            Assert.Equal(help, Run(typeof(PBC4cipActions), "X", Data + "train.arff", NewFolder()));
            // C with too few arguments prints the help rather than an error.
            Assert.Equal(help, Run(typeof(PBC4cipActions), "C", Data + "test.arff", NewFolder(), "train.patterns"));
            // A missing main dataset is reported in a single error line instead of the help.
            Assert.Equal("Error: the <MainDataset> missing.arff does not exist" + Environment.NewLine,
                Run(typeof(PBC4cipActions), "T", "missing.arff", NewFolder()));
        }
    }
}

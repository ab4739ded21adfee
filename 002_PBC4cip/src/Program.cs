/*
 * Runs PBC4cip from the command line. The first argument picks one of two stages, and Main checks
 * the argument count and shape before going on. Training reads an ARFF dataset through
 * PBC4cipActions and mines patterns, then writes them to the output folder as a binary .patterns
 * file and a .CSV listing. Classification reads a .patterns file written by training, loads the
 * testing and training datasets, and runs PBC4cipActions.Classification on them. It then writes
 * the confusion matrix, TPrate, FPrate and AUC to a .result file. Training must therefore run
 * before classification.
 */
using System;
using System.Linq;
using System.IO;

using PBC4cip.Core;
using PBC4cip.Core.IO;
using PBC4cip.Core.SupervisedClassifiers.EmergingPatterns;
using PBC4cip.Core.SupervisedClassifiers.DecisionTrees.Builder;
using PBC4cip.Core.SupervisedClassifiers.DecisionTrees.DistributionEvaluators;
using PBC4cip.Core.SupervisedClassifiers.DecisionTrees.DistributionTesters;
using PBC4cip.Core.SupervisedClassifiers.DecisionTrees.SplitIteratorProviders;
using PBC4cip.Core.SupervisedClassifiers.Evaluators;
using PBC4cip.Core.SupervisedClassifiers.EmergingPatterns.Classifiers;
using PBC4cip.Core.SupervisedClassifiers.EmergingPatterns.Miners;
using PBC4cip.Core.SupervisedClassifiers.Evaluators.Measures;

namespace PBC4cip
{
    /// <summary>
    /// This program does the contrast patterns mining for PBC4cip classifier.
    /// </summary>
    class Program
    {
        
        static void Main(string[] args)
        {
            // With no arguments, or "/?" as the first, only the usage text is printed.
            if(args.Length == 0)
            {
                WriteHelp();
                return;
            }
            if (args[0] == "/?")
            {
                WriteHelp();
                return;
            }
            // At least three arguments are needed for either stage. For example "T iris.arff out"
            // has three and is accepted, while "T iris.arff" prints help.
            if (args.Length > 2)
            {
                if (!CheckingMainArg(args))
                {
                    WriteHelp();
                    return;
                }
                // Training reads only args[1] and args[2], so any further arguments are ignored.
                if (args[0].ToUpperInvariant() == "T")
                    Training(args);    //Training is the first parameter

                // Classification needs five arguments, so it gets a second check that training
                // does not need.
                if (args[0].ToUpperInvariant() == "C")
                {
                    if (!CheckingClassArg(args))
                    {
                        WriteHelp();
                        return;
                    }
                    Classification(args);    //Classification is the first parameter
                }
            }
            else
            {
                WriteHelp();
                return;
            }
        }

        /// <summary>
        /// The action letter is matched case-insensitively, so "t" and "c" also work. Any other
        /// letter sends Main to the help text.
        /// </summary>
        private static bool CheckingMainArg(String[] args)
        {
            if (args[0].ToUpperInvariant() == "T")
                return true;
            if (args[0].ToUpperInvariant() == "C")
                return true;
            return false;
        }

        /// <summary>
        /// The length test comes first so that args[3] and args[4] can be read without going out of
        /// range. The file checks look for a substring, not a true extension, so "data.arff.bak"
        /// passes. The output folder in args[2] is not checked here.
        /// </summary>
        private static bool CheckingClassArg(String[] args)
        {
            //Checking classification parameters
            if (args.Length < 5)
                return false;
            if (args[0].ToUpperInvariant() != "C")  //Classification is the first parameter
                return false;
            if (!args[1].ToLowerInvariant().Contains(".arff"))
                return false;
            if (!args[3].ToLowerInvariant().Contains(".patterns"))
                return false;
            if (!args[4].ToLowerInvariant().Contains(".arff"))
                return false;
            return true;
        }

        private static void Training(string[] args)
        {
            // For example "T data/iris.arff res" gives trainingFileName "data/iris.arff" and
            // outputFolder "res", which leads to res/iris.patterns and res/iris.CSV.
            String trainingFileName = args[1];
            string outputFolder = args[2];
            //Checking trainingFileName
            if (!File.Exists(trainingFileName))
            {
                Console.WriteLine("Error: the <MainDataset> {0} does not exist", trainingFileName);
                return;
            }

            //Starting the training.
            PBC4cipActions action = new PBC4cipActions();
            //Starting the training
            IEmergingPattern[] patterns = action.Training(trainingFileName);

            //Checking the outputfolder, creating it if necessary.
            if (!Directory.Exists(outputFolder))
                Directory.CreateDirectory(outputFolder);

            //Saving the patterns in a binary format, it will have the extension patterns
            string patternFileName = Path.Combine(outputFolder, Path.GetFileNameWithoutExtension(trainingFileName));

            //Getting the patterns in CSV format
            string content = GetPatternsInCSV(patterns);

            //Saving the patterns in binary format, it will have the extension patterns
            BinarySerializer.Serialize(patterns, patternFileName + ".patterns");

            //Writing the CSV file with the patterns.
            File.WriteAllText(patternFileName + ".CSV", content);
        }

        /// <summary>
        /// Builds one header row and then one row per pattern. IDs start at 1 and count up in
        /// pattern order, and each description is the pattern's ToString text.
        /// </summary>
        private static string GetPatternsInCSV(IEmergingPattern[] patterns)
        {
            string content = "ID, Description \r\n";
            int id = 1;
            foreach (var pattern in patterns)
            {
                content += String.Format("{0},{1}\r\n", id, pattern);
                id++;
            }
            return content;
        }

        /// <summary>
        /// The arguments must come in this order: testing dataset, output folder, patterns file,
        /// training dataset. Each file is checked for existence in turn, and the first missing one
        /// prints an error and stops the run before any work is done.
        /// </summary>
        static void Classification(string[] args)
        {
            String testingFileName = args[1];
            string outputFolder = args[2];
            string patternFileName = args[3];
            String trainingFileName = args[4];
            //Checking testingFileName
            if (!File.Exists(testingFileName))
            {
                Console.WriteLine("Error: the <MainDataset> {0} does not exist", testingFileName);
                return;
            }

            if (!File.Exists(patternFileName))
            {
                Console.WriteLine("Error: the <Patterns> {0} does not exist", patternFileName);
                return;
            }

            if (!File.Exists(trainingFileName))
            {
                Console.WriteLine("Error: the <OtherDataset> {0} does not exist", trainingFileName);
                return;
            }

            //Starting the classification
            PBC4cipActions action = new PBC4cipActions();
            //Getting the patterns
            IEmergingPattern[] patternsArray = (IEmergingPattern[])BinarySerializer.Deserialize(patternFileName);
            //Starting classification step
            CrispAndPartitionEvaluation eval = action.Classification(patternsArray, testingFileName, trainingFileName);

            //Written Results
            WrittenResult(eval, outputFolder, testingFileName);
        }

        private static void WrittenResult(CrispAndPartitionEvaluation eval, string outputFolder, string testingDataset)
        {
            // AUC, TPrate and FPrate are all computed for class index 0 only.
            var aucMeasure = AUCMeasure.AUC_Measure(eval.ConfusionMatrix, 0);
            var basicEvaluation = eval.ConfusionMatrix.ComputeBasicEvaluation(0);
            // The class label is taken from the confusion matrix text, from just after the first
            // "a = " up to the next newline. For example "...a = yes\n..." gives start just past
            // "a = ", length 3 and classDescription "yes". This relies on ToString containing "a =
            // " followed by a newline.
            int start = eval.ConfusionMatrix.ToString().IndexOf("a = ") + 4; //4 is the size of the a = 
            int length = eval.ConfusionMatrix.ToString().Substring(start).IndexOf("\n");
            string classDescription = eval.ConfusionMatrix.ToString().Substring(start, length);
 
            string content = string.Format("Results for the testing dataset --> {0}\r\n\r\n", Path.GetFileName(testingDataset));
            content += eval.ConfusionMatrix.ToString() + "\r\n";
            content += string.Format("Measures for the class {0}\r\n", classDescription);
            content += string.Format("TPrate:{0}\r\n", basicEvaluation.TPrate);
            content += string.Format("FPrate:{0}\r\n", basicEvaluation.FPrate);
            content += string.Format("AUC:{0}\r\n", aucMeasure);
            if (!Directory.Exists(outputFolder))
                Directory.CreateDirectory(outputFolder);
            // The result file is named after the testing dataset, so res/iris.result for
            // iris.arff, and File.WriteAllText overwrites any earlier result of the same name.
            string filename = Path.Combine(outputFolder, Path.GetFileNameWithoutExtension(testingDataset));

            File.WriteAllText(filename+".result", content);
        }

        /// <summary>
        /// Prints the usage text, which lists the expected argument order for both stages.
        /// </summary>
        private static void WriteHelp()
        {
            string text = @"Please, the program uses the following parameters: <Action> <MainDataset> <OutputFolder> <Patterns> <OtherDataset>
For training stage the program should be executed with the following parameters: <Action> <Dataset> <OutputFolder>
<Action> - The letter T for the training stage and the letter C for the classification stage.
<MainDataset> - For <Action> equal to letter T then the <MainDataset> should have the the training dataset filename in ARFF format
For <Action> equal to letter C then the <SourceDataset> should have the the testing dataset filename in ARFF format
<OutputFolder> - The path (folder) to save the results.
For <Action> equal to letter T then the <OutputFolder> will have the contrast patterns extracted. These patterns will be in both binary and CSV format.
For <Action> equal to letter C then the <OutputFolder> should contain the Confusion Matrix according to the testing dataset.
<Patterns> - The filename with the contrast patterns extracted. It is only used for <Action> equal to letter C.
<OtherDataset> - The filename with the training dataset. It is only used for <Action> equal to letter C.";
            Console.WriteLine(text);
        }

    }
}

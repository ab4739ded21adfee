/*
 * Command-line front end that either mines patterns from a training ARFF file and cost matrix or
 * classifies a testing ARFF file with previously saved patterns. Main checks the argument count
 * and the action letter (T or C, any case), dispatches to Training or Classification, and prints
 * the help text for invalid calls. Training delegates mining to CSPmCACSPActions, then writes the
 * patterns to the output folder both as a binary .patterns file and as a CSV listing.
 * Classification loads that binary file, delegates scoring and evaluation to CSPmCACSPActions, and
 * WrittenResult writes the confusion matrix, class-0 rates and total cost to a .result file.
 */
using System;
using System.IO;
using CSPmCACSP;
using PBC4cip.Core.IO;
using PBC4cip.Core.SupervisedClassifiers;
using PBC4cip.Core.SupervisedClassifiers.EmergingPatterns;
using PBC4cip.Core;
using PBC4cip.Core.SupervisedClassifiers.Evaluators.Measures;
using PBC4cip.Core.SupervisedClassifiers.Evaluators;

namespace PBC4cip
{
    class Program
    {
        /// <summary>
        /// Fewer than three arguments ends in the help text; e.g. "T train.arff" alone is rejected
        /// before any file is touched.
        /// </summary>
        static void Main(string[] args)
        {
            //When in number is the testing or training is missing
            if (args.Length == 0)
                WriteHelp();
            else
            {
                #region Validation of arguments
                if (args[0] == "/?")
                {
                    WriteHelp();
                    return;
                }
                
                if (args.Length > 2)
                {
                    if (!CheckingMainArg(args))
                        WriteHelp();
                    else
                    {
                        // Training gets no extension or count check beyond three arguments; a
                        // missing cost matrix argument is caught inside Training.
                        if (args[0].ToUpperInvariant() == "T")
                            Training(args);

                        if (args[0].ToUpperInvariant() == "C")
                        {
                            // Classification needs this stricter check because it reads args[3] to
                            // args[5] without bounds checks.
                            if (!CheckingClassArg(args))
                                WriteHelp();
                            else
                                Classification(args);
                        }
                    }
                }
                else
                {
                    WriteHelp();
                }
                #endregion
            }
        }

        /// <summary>
        /// 'T|C <MainDataset> <OutputFolder> <Patterns> <OtherDataset> <CostMatrix>'
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        static bool CheckingMainArg(string[] args)
        {
            //Checking Training of Classify action
            if (args[0].ToUpperInvariant() == "T")
                return true;
            else if (args[0].ToUpperInvariant() == "C")
                return true;
            else
                return false;
        }

        //'T|C <MainDataset> <OutputFolder> <Patterns> <OtherDataset> <CostMatrix>'
        static bool CheckingClassArg(string[] args)
        {
            // Extensions are matched with Contains on the lower-cased name, so the suffix may
            // appear anywhere; "data.ARFF.bak" passes. The output folder in args[2] is not
            // checked.
            if (args.Length < 6)
                return false;

            //Checking Training of Classify action
            if (args[0].ToUpperInvariant() != "C")
                return false;

            //Checking the dataset filename
            if (!args[1].ToLowerInvariant().Contains(".arff"))
                return false;

            //Checking the patterns file
            if (!args[3].ToLowerInvariant().Contains(".patterns"))
                return false;

            //Checking the other dataset filename
            if (!args[4].ToLowerInvariant().Contains(".arff"))
                return false;

            if (!args[5].ToLowerInvariant().Contains(".cost"))
                return false;

            return true;
        }

        static void Training(string[] args)
        {
            //T <MainDataset> <OutputFolder> <CostMatrix>
            string trainDat = args[1];
            string outputFolder = args[2];
            // With only three arguments the name is empty, File.Exists returns false for it and
            // the error below is printed, so training in practice needs four arguments.
            string costMatrixFilename = args.Length > 3 ? args[3] : "";

            // Both paths are checked before mining, so a wrong path fails without creating the
            // output folder.
            if (!File.Exists(trainDat) || !File.Exists(costMatrixFilename))
            {
                Console.WriteLine("Error: the <MainDataset> {0} or <CostMatrix> {1} are not exists", trainDat, costMatrixFilename);
                return;
            }

            CSPmCACSPActions actions = new CSPmCACSPActions();
            var pats = actions.Training(trainDat, costMatrixFilename);

            // The folder is created only after mining has returned.
            if (!Directory.Exists(outputFolder))
                Directory.CreateDirectory(outputFolder);

            //Write the results in binary and CSV files
            string filePath = Path.Combine(outputFolder, Path.GetFileNameWithoutExtension(trainDat));

            string csvResults = GetPatternsInCSV(pats);

            // Both files share the dataset's base name; e.g. trainDat "data/iris.arff" with
            // outputFolder "out" gives "out/iris.patterns" and "out/iris.CSV", and the CSV
            // replaces any earlier one.
            BinarySerializer.Serialize(pats, filePath + ".patterns");
            File.WriteAllText(filePath + ".CSV", csvResults);
        }

        /// <summary>
        /// Builds the CSV text as a header plus one row per pattern, numbered from 1 in array
        /// order, with the pattern's ToString as the description; an empty array yields only the
        /// header.
        /// </summary>
        static string GetPatternsInCSV(IEmergingPattern[] patterns)
        {
            //Header of CSV file  
            string str = "ID, Description \r\n";
            int id = 1;

            foreach (var ep in patterns)
            {
                //The number of the pat
                str += string.Format("{0},{1}\r\n", id, ep);

                id++;
            }

            return str;
        }

        /// <summary>
        /// Indexing up to args[5] is in range because CheckingClassArg has already required six
        /// arguments.
        /// </summary>
        static void Classification(string[] args)
        {
            //C <TestDataset> <OutputFolder> <Patterns> <TrainDataset> <CostMatrix>
            string testingDataset = args[1];
            string outputFolder = args[2];
            string patternsFilename = args[3];
            string otherDataset = args[4];
            string costMatrixFilename = args[5];

            // Files are checked in argument order and the method stops at the first missing one,
            // so a run reports one error at most.
            if (!File.Exists(testingDataset))
            {
                Console.WriteLine("Error: the <MainDataset> {0} does not exist", testingDataset);
                return;
            }

            if (!File.Exists(patternsFilename))
            {
                Console.WriteLine("Error: the <Patterns> {0} does not exist", patternsFilename);
                return;
            }

            if (!File.Exists(otherDataset))
            {
                Console.WriteLine("Error: the <OtherDataset> {0} does not exist", otherDataset);
                return;
            }

            if (!File.Exists(costMatrixFilename))
            {
                Console.WriteLine("Error: the <CostMatrix> {0} does not exist", costMatrixFilename);
                return;
            }
            
            CSPmCACSPActions actions = new CSPmCACSPActions();

            // The cast assumes the file holds an IEmergingPattern array as written by Training;
            // any other content throws here.
            IEmergingPattern[] patterns = (IEmergingPattern[])BinarySerializer.Deserialize(patternsFilename);

            // otherDataset is the training dataset and goes in the trainingFileName position.
            CrispAndPartitionEvaluation result =
                actions.Classification(patterns, testingDataset, otherDataset, costMatrixFilename);

            WrittenResult(result, outputFolder, testingDataset, costMatrixFilename);
        }

        /// <summary>
        /// Reloads the cost matrix because classification returns only the evaluation, then
        /// combines it with the confusion matrix into a total cost.
        /// </summary>
        static void WrittenResult(CrispAndPartitionEvaluation eval, string outputFolder, string testingDataset, string costMatrixFilename)
        {
            CostMatrixSerializer costMatrixSerializer = new CostMatrixSerializer();
            
            CostMatrix costMatrix = costMatrixSerializer.Deserialize(costMatrixFilename);
            
            double totalCost = CostMatrixMeasure.TotalCost(eval.ConfusionMatrix, costMatrix);

            //Computing the basic evaluation for the first class
            BasicEvaluation be = eval.ConfusionMatrix.ComputeBasicEvaluation(0);

            //Obtaining the positive class
            int i = eval.ConfusionMatrix.ToString().IndexOf("a = ") + 4;
            int j = eval.ConfusionMatrix.ToString().Substring(i).IndexOf("\n");

            // sClass is the text from just past the first "a = " up to the next newline: i skips
            // the four characters of "a = ", j is the distance to the newline. E.g. for text
            // containing "a = yes\n", i lands on 'y', j is 3 and sClass is "yes". The report uses
            // this name as the label for the index-0 rates computed above.
            string sClass = eval.ConfusionMatrix.ToString().Substring(i, j);

            // The report holds the testing file name, the confusion matrix text, TPrate and FPrate
            // for class index 0 and the total cost, separated by CRLF.
            string str = String.Format("Results for the testing dataset --> {0}\r\n\r\n", Path.GetFileName(testingDataset));
            str += eval.ConfusionMatrix + "\r\n";
            str += string.Format("Measures for the class {0}\r\n", sClass);
            str += string.Format("TPrate:{0}\r\n", be.TPrate);
            str += string.Format("FPrate:{0}\r\n", be.FPrate);
            str += string.Format("Total Cost:{0}\r\n", totalCost);

            //Saving Confusion Matrix
            if (!Directory.Exists(outputFolder))
                Directory.CreateDirectory(outputFolder);
            // Named after the testing dataset, e.g. "test/iris-tst.arff" gives "iris-tst.result"
            // in the output folder, and File.WriteAllText replaces any earlier result of that
            // name.
            string filePath = Path.Combine(outputFolder, Path.GetFileNameWithoutExtension(testingDataset));
            
            File.WriteAllText(filePath + ".result", str);
        }

        /// <summary>
        /// Prints the fixed usage text; Main calls it for every rejected argument list and then
        /// ends without further work.
        /// </summary>
        static void WriteHelp()
        {
            string str = @"Please, the program uses the following parameters: <Action> <MainDataset> <OutputFolder> <Patterns> <OtherDataset> <CostMatrix>
For training stage the program should be executed with the following parameters: <Action> <Dataset> <OutputFolder>
<Action> - The letter T for the training stage and the letter C for the classification stage.
<MainDataset> - For <Action> equal to letter T then the <MainDataset> should have the the training dataset filename in ARFF format
<CostMatrix> - For <Action> equal to letter T then the <CostMatrix> should have the the cost matrix filename in cost format (similar to used in WEKA)
For <Action> equal to letter C then the <SourceDataset> should have the the testing dataset filename in ARFF format
<OutputFolder> - The path (folder) to save the results.
For <Action> equal to letter T then the <OutputFolder> will have the contrast patterns extracted. These patterns will be in both binary and CSV format.
For <Action> equal to letter C then the <OutputFolder> should contain the Confusion Matrix according to the testing dataset.
<Patterns> - The filename with the contrast patterns extracted. It is only used for <Action> equal to letter C.
<OtherDataset> - The filename with the training dataset. It is only used for <Action> equal to letter C.
<CostMatrix> - For <Action> equal to letter C then the <CostMatrix> should have the the cost matrix filename in cost format (similar to used in WEKA)";

            Console.WriteLine(str);
        }
    }
}

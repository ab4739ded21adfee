/*
 * Checks the CSPmCACSP command line and the cost-sensitive pieces it uses, with the cost matrix
 * read once from data/costs.cost. That matrix is [[0, 5], [1, 0]]: predicting class 1 for class 0
 * costs 5, the reverse costs 1, so class 0 weighs five times more. The first three tests run the
 * program and check the files and text it produces. The rest recompute values by hand from that
 * matrix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PBC4cip.Core;
using PBC4cip.Core.IO;
using PBC4cip.Core.SupervisedClassifiers.DecisionTrees.DistributionEvaluators;
using PBC4cip.Core.SupervisedClassifiers.Evaluators;
using PBC4cip.Core.SupervisedClassifiers.Evaluators.Measures;
using PBC4cip.Core.SupervisedClassifiers.PostProcessors;
using Xunit;
using static PBC4cip.Tests.PBC4cipTests;

namespace CSPmCACSP.Tests
{
    /// <summary>
    /// The jobs of the CSPmCACSP program, run through its Main on data/, and the cost-sensitive rules they rest on.
    /// </summary>
    public class CSPmCACSPTests
    {
        private static readonly CostMatrix Costs = new CostMatrixSerializer().Deserialize(Data + "costs.cost");

        [Fact]
        public void TrainingWritesThePatternsInBinaryAndCSV()
        {
            string output = NewFolder();
            // T trains on train.arff with the cost file and writes its outputs into the new
            // folder.
            Run(typeof(CSPmCACSPActions), "T", Data + "train.arff", output, Data + "costs.cost");

            Assert.True(File.Exists(output + "train.patterns"));
            string[] lines = File.ReadAllLines(output + "train.CSV");
            Assert.Equal("ID, Description ", lines[0]);
            // The first pattern row has ID 1, one or more bracketed items, then two supports, one
            // per class.
            Assert.Matches(@"^1,(\[[^\]]+\] )+[0-9.]+ [0-9.]+$", lines[1]);
        }

        [Fact]
        public void ClassificationWritesTheResultWithItsTotalCost()
        {
            string output = NewFolder();
            Run(typeof(CSPmCACSPActions), "T", Data + "train.arff", output, Data + "costs.cost");
            // Classification reads the patterns written by the training run, so the two runs must
            // stay in this order.
            Run(typeof(CSPmCACSPActions), "C", Data + "test.arff", output.TrimEnd('/'), output + "train.patterns", Data + "train.arff", Data + "costs.cost");

            string result = File.ReadAllText(output + "test.result");
            Assert.Contains("Measures for the class bad\r\n", result);
            int[] counts = ConfusionCounts(result);
            // The test set holds twelve instances in all.
            Assert.Equal(12, counts.Sum());
            // If the counts read as [bad→bad, bad→good, good→bad, good→good], the false positive
            // rate of bad is good→bad over all actual good. The total cost is then 5 per bad→good
            // plus 1 per good→bad.
            Assert.Contains($"FPrate:{(double)counts[2] / (counts[2] + counts[3])}\r\nTotal Cost:{counts[1] * 5 + counts[2]}\r\n", result);
        }

        [Fact]
        public void WrongArgumentsPrintTheHelpOnceAndMissingFilesTheError()
        {
            string help = Run(typeof(CSPmCACSPActions));
            // The help text must appear exactly once in the output.
            Assert.Single(Regex.Matches(help, "Please, the program uses"));
            Assert.Equal(help, Run(typeof(CSPmCACSPActions), "/?"));
            // C with too few arguments gives the same help as no arguments.
            Assert.Equal(help, Run(typeof(CSPmCACSPActions), "C", Data + "test.arff", NewFolder()));
            // A missing cost file gives the error with both paths as they were passed.
            Assert.Equal($"Error: the <MainDataset> {Data}train.arff or <CostMatrix> none.cost are not exists" + Environment.NewLine,
                Run(typeof(CSPmCACSPActions), "T", Data + "train.arff", NewFolder(), "none.cost"));
            // Training with no cost argument at all also fails with the dataset error.
            Assert.StartsWith("Error: the <MainDataset>", Run(typeof(CSPmCACSPActions), "T", Data + "train.arff", NewFolder()));
        }

        [Fact]
        public void CostFileIsReadByActualAndPredictedClass()
        {
            Assert.Equal(2, Costs.Size);
            // Read row by row: the row is the actual class, the column the predicted one.
            Assert.Equal(new double[] { 0, 5, 1, 0 }, new[] { Costs[0, 0], Costs[0, 1], Costs[1, 0], Costs[1, 1] });
        }

        [Fact]
        public void CostSensitiveGainPrefersTheSplitThatIsolatesTheCostlyClass()
        {
            // With 0/1 costs every row sums to 1, so all weights are 1 and this is plain
            // information gain.
            var plain = new QuinlanGainCostSensitive { CostMatrix = new CostMatrix(new double[,] { { 0, 1 }, { 1, 0 } }) };
            var costly = new QuinlanGainCostSensitive { CostMatrix = Costs };
            double[] parent = { 2, 8 };
            double[][] isolating = { new double[] { 2, 3 }, new double[] { 0, 5 } }, pure = { new double[] { 1, 0 }, new double[] { 1, 8 } };

            // Plain: the parent {2,8} has entropy 0.722. The pure split leaves 0.9 × H(1/9) ≈
            // 0.453, a gain of 0.269, while the isolating split leaves 0.5 × H(0.4) ≈ 0.486, a
            // gain of 0.236.
            Assert.True(plain.Evaluate(parent, pure) > plain.Evaluate(parent, isolating));
            // Costly weights class 0 by its row sum of 5, so the parent {10,8} has entropy 0.991.
            // Isolating gives {10,3} and {0,5}, a gain of ≈ 0.428, while pure gives {5,0} and
            // {5,8}, a gain of ≈ 0.297.
            Assert.True(costly.Evaluate(parent, isolating) > costly.Evaluate(parent, pure));
            double entropyOfOneThird = -(Math.Log2(1 / 3.0) + 2 * Math.Log2(2 / 3.0)) / 3;
            // The parent {2,2} has entropy 1; child {1,0} is pure, and child {1,2} holds 3 of the
            // 4 instances with entropy H(1/3).
            Assert.Equal(1 - 0.75 * entropyOfOneThird, plain.Evaluate(new double[] { 2, 2 }, new double[] { 1, 0 }, new double[] { 1, 2 }), 10);
        }

        [Fact]
        public void CostPostProcessingTurnsTheDecisionToTheClassExpensiveToMiss()
        {
            double[] costs = new ApplyCostPostProcessor { CostMatrix = Costs }.Process(new[] { 0.3, 0.7 });
            // Predicting 0 costs 0.7 × 1 from the class 1 score, and predicting 1 costs 0.3 × 5
            // from the class 0 score.
            Assert.Equal(new[] { 0.7, 1.5 }, costs.Select(cost => Math.Round(cost, 10)));
            double[] scores = new CostToAccuracyPostProcessor().Process(costs);
            // The costs sum to 2.2, so the cheaper class 0 scores about 0.682 and class 1 about
            // 0.318.
            Assert.Equal(1 - 0.7 / 2.2, scores[0], 10);
            Assert.Equal(1 - 1.5 / 2.2, scores[1], 10);
            // All-zero costs give every class 1 instead of dividing by zero.
            Assert.Equal(new double[] { 1, 1 }, new CostToAccuracyPostProcessor().Process(new double[] { 0, 0 }));
        }

        [Fact]
        public void TotalCostAddsTheCostOfEachDecision()
        {
            var results = new List<double[]> { new[] { 0.2, 0.8 }, new[] { 0.6, 0.4 }, new[] { 0.9, 0.1 }, new[] { 0.1, 0.9 } };
            ConfusionMatrix matrix = new CrispAndPartitionEvaluator().Evaluate(new[] { "bad", "good" }, new List<int> { 0, 0, 1, 1 }, results).ConfusionMatrix;
            // Taking the highest score gives predictions 1, 0, 0, 1 against expected 0, 0, 1, 1.
            // That is one 0→1 at cost 5 and one 1→0 at cost 1, a total of 6.
            Assert.Equal(6, CostMatrixMeasure.TotalCost(matrix, Costs));
        }
    }
}

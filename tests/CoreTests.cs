/*
 * Tests for the shared library that the program's jobs rest on: ARFF reading, Hellinger split
 * scoring, split generation, PBC4cip vote weighting and confusion-matrix output. Apart from the
 * ARFF test, which reads train.arff from the folder that PBC4cipTests.Data points to, every test
 * builds its input in memory and checks exact values. The Income and Class features form a
 * two-column schema, and Row fills rows in that schema.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PBC4cip.Core;
using PBC4cip.Core.IO;
using PBC4cip.Core.SupervisedClassifiers.DecisionTrees.DistributionEvaluators;
using PBC4cip.Core.SupervisedClassifiers.DecisionTrees.SplitIteratorProviders;
using PBC4cip.Core.SupervisedClassifiers.EmergingPatterns;
using PBC4cip.Core.SupervisedClassifiers.Evaluators;
using PBC4cip.Core.SupervisedClassifiers.Evaluators.Measures;
using Xunit;
using PBC4cipClassifier = PBC4cip.Core.SupervisedClassifiers.EmergingPatterns.Classifiers.PBC4cip;

namespace PBC4cip.Tests
{
    /// <summary>
    /// The rules of the shared library that the jobs rest on.
    /// </summary>
    public class CoreTests
    {
        private static readonly Feature Income = new Feature { Name = "income", Index = 0 };
        /// <summary>
        /// The class value stored in a row is an index into Values, so 0 stands for bad and 1 for
        /// good.
        /// </summary>
        private static readonly NominalFeature Class = new NominalFeature { Name = "class", Index = 1, Values = new[] { "bad", "good" } };

        /// <summary>
        /// The array positions match Income.Index and Class.Index, so both features read their own
        /// column.
        /// </summary>
        private static Instance Row(double income, int classIndex)
        {
            return new Instance(new[] { income, classIndex });
        }

        [Fact]
        public void ARFFReadsNominalNumericQuotedAndMissingValues()
        {
            List<Instance> instances = new ARFFSerializer().Deserialize(PBC4cipTests.Data + "train.arff", out InstanceModel model);

            Assert.Equal(new[] { "income", "age", "home type", "class" }, model.Features.Select(feature => feature.Name));
            var home = (NominalFeature)model.Features[2];
            Assert.Equal(new[] { "own", "rent", "with parents" }, home.Values);
            Assert.IsNotType<NominalFeature>(model.Features[1]);
            Assert.Same(model.Features[3], model.ClassFeature());
            Assert.Equal(12, instances.Count);
            // Rows are indexed by feature, and nominal values come back as indexes into Values: 2
            // on the home feature is "with parents".
            Assert.Equal(900, instances[1][model.Features[0]]);
            Assert.Equal(2, instances[1][home]);
            Assert.Equal(0, instances[1][model.ClassFeature()]);
            // A missing value is read as NaN, not as 0 or an error.
            Assert.True(double.IsNaN(instances[3][model.Features[1]]));
        }

        [Fact]
        public void HellingerScoresASplitByHowItSeparatesTheClasses()
        {
            var hellinger = new Hellinger();
            // A split that puts each class wholly on one side is expected to score √2, and one
            // whose children keep the parent's 1:2 ratio scores 0. Both are compared to 10 decimal
            // places.
            Assert.Equal(Math.Sqrt(2), hellinger.Evaluate(new double[] { 4, 8 }, new double[] { 4, 0 }, new double[] { 0, 8 }), 10);
            Assert.Equal(0, hellinger.Evaluate(new double[] { 4, 8 }, new double[] { 2, 4 }, new double[] { 2, 4 }), 10);
            //Three classes: the best of each class against the others; the third, absent from the parent, adds nothing.
            Assert.Equal(Math.Sqrt(2), hellinger.Evaluate(new double[] { 2, 2, 0 }, new double[] { 2, 0, 0 }, new double[] { 0, 2, 0 }), 10);
        }

        [Fact]
        public void SplitsAreMidpointsAndNominalValuesLeavingMissingValuesOut()
        {
            // The distinct known incomes are 1, 2 and 3, so the cuts are 1.5 and 2.5. The repeated
            // 3 adds no cut, and the NaN row is counted on neither side.
            var instances = new[] { Row(3, 1), Row(1, 0), Row(double.NaN, 0), Row(3, 0), Row(2, 1) };
            var splits = new StandardSplitIteratorProvider().GetSplits(Income, instances, Class).ToList();

            Assert.Equal(new[] { "[income <= 1.5]", "[income <= 2.5]" }, splits.Select(split => split.Left.ToString()));
            Assert.Equal("[income > 2.5]", splits[1].Right.ToString());
            // At 2.5, Row(1,0) and Row(2,1) fall left and the two rows with income 3 fall right,
            // giving one row of each class on each side.
            Assert.Equal(new double[] { 1, 1 }, splits[1].LeftDistribution);
            Assert.Equal(new double[] { 1, 1 }, splits[1].RightDistribution);

            // Splitting on a nominal feature gives one value against the rest for each value, with
            // good coming first. Here the NaN income row counts as bad, because only the class
            // column is tested.
            var nominal = new StandardSplitIteratorProvider().GetSplits(Class, instances, Class).ToList();
            Assert.Equal(new[] { "[class = good] [class != good]", "[class = bad] [class != bad]" }, nominal.Select(split => split.Left + " " + split.Right));
            Assert.Equal(new double[] { 0, 2 }, nominal[0].LeftDistribution);
            Assert.Equal(new double[] { 3, 0 }, nominal[0].RightDistribution);
        }

        [Fact]
        public void PBC4cipWeightingLetsAMinorityClassOutvoteAMajorityWithMoreSupport()
        {
            var low = new List<Item> { new LessOrEqualThanItem { Feature = Income, Value = 5 } };
            var high = new List<Item> { new GreaterThanItem { Feature = Income, Value = 5 } };
            // The training sample holds incomes 0 to 9, with classes 0 for the first two rows and
            // 1 for the other eight.
            var classifier = new PBC4cipClassifier
            {
                Patterns = new[]
                {
                    new EmergingPattern { Items = low, Supports = new[] { 0.5, 0 } },
                    new EmergingPattern { Items = low, Supports = new[] { 0, 0.9 } },
                    new EmergingPattern { Items = high, Supports = new[] { 0.5, 0.1 } }
                },
                ClassFeature = Class,
                TrainingSample = Enumerable.Range(0, 10).Select(i => Row(i, i < 2 ? 0 : 1)).ToList()
            };

            //Raw supports 0.5 against 0.9; weights 0.8 / 1 and 0.2 / 1 give 0.4 against 0.18.
            double[] scores = classifier.Classify(Row(1, 1));
            // Income 1 matches only the two low patterns, and the scores are normalised by their
            // sum 0.4 + 0.18 = 0.58.
            Assert.Equal(0.4 / 0.58, scores[0], 10);
            Assert.Equal(0.18 / 0.58, scores[1], 10);
            // A row that matches no pattern gets a zero score in every class.
            Assert.Equal(new double[] { 0, 0 }, classifier.Classify(Row(double.NaN, 1)));
        }

        [Fact]
        public void ConfusionMatrixPrintsInWekaLayoutWithItsRatesAndAUC()
        {
            var expected = new List<int> { 0, 0, 1, 1, 1, 1 };
            // The predicted class here is the higher score, and the tie { 0.5, 0.5 } goes to bad.
            // So both bad rows land in column a, and the good rows split 1 to bad (0.6) and 3 to
            // good.
            var results = new List<double[]>
            {
                new[] { 0.9, 0.1 }, new[] { 0.5, 0.5 }, new[] { 0.2, 0.8 }, new[] { 0.6, 0.4 }, new[] { 0, 1.0 }, new[] { 0, 1.0 }
            };
            ConfusionMatrix matrix = new CrispAndPartitionEvaluator().Evaluate(new[] { "bad", "good" }, expected, results).ConfusionMatrix;

            // Rows are the actual classes and columns the predicted ones, with each line ending in
            // \n.
            Assert.Equal(" a b   <-- classified as\n 2 0 | a = bad\n 1 3 | b = good\n", matrix.ToString());
            BasicEvaluation evaluation = matrix.ComputeBasicEvaluation(0);
            Assert.Equal(1, evaluation.TPrate);
            // For class bad, TP is 2 of 2 and FP is 1 of 4. The AUC below follows as (1 + 1 −
            // 0.25) / 2 = 0.875.
            Assert.Equal(0.25, evaluation.FPrate);
            Assert.Equal(0.875, AUCMeasure.AUC_Measure(matrix, 0));
            Assert.Equal(0.75, matrix.ComputeBasicEvaluation(1).TPrate);
        }
    }
}

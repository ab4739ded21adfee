/*
 * Trains and applies a cost-sensitive contrast-pattern classifier over ARFF datasets and a cost
 * matrix file. Training gives the cost matrix to a decision-tree builder, hands that builder to a
 * random-forest miner of 100 trees and returns the mined patterns as an array. Classification
 * takes such an array, reloads the training data and cost matrix, and scores each testing instance
 * with a sum-of-support classifier. It passes the scores through two post-processors and evaluates
 * them against the true classes. The two methods share no state; the pattern array one returns and
 * the other receives is their only link.
 */
using PBC4cip.Core;
using PBC4cip.Core.IO;
using PBC4cip.Core.SupervisedClassifiers;
using PBC4cip.Core.SupervisedClassifiers.DecisionTrees;
using PBC4cip.Core.SupervisedClassifiers.DecisionTrees.Builder;
using PBC4cip.Core.SupervisedClassifiers.DecisionTrees.DistributionEvaluators;
using PBC4cip.Core.SupervisedClassifiers.DecisionTrees.DistributionTesters;
using PBC4cip.Core.SupervisedClassifiers.DecisionTrees.SplitIteratorProviders;
using PBC4cip.Core.SupervisedClassifiers.EmergingPatterns;
using PBC4cip.Core.SupervisedClassifiers.EmergingPatterns.Classifiers;
using PBC4cip.Core.SupervisedClassifiers.EmergingPatterns.Miners;
using PBC4cip.Core.SupervisedClassifiers.Evaluators;
using PBC4cip.Core.SupervisedClassifiers.PostProcessors;
using System.Collections.Generic;
using System.Linq;

namespace CSPmCACSP
{
    /// <summary>
    /// Holds no fields, so each call re-reads every file it needs and the methods can run on any
    /// fresh instance.
    /// </summary>
    public class CSPmCACSPActions
    {
        public IEmergingPattern[] Training(string trainingFileName, string costMatrixFileName)
        {
            ARFFSerializer trainingSerializer = new ARFFSerializer();
            CostMatrixSerializer costMatrixSerializer = new CostMatrixSerializer();

            InstanceModel trainingModel;
            IEnumerable<Instance> training = trainingSerializer.Deserialize(trainingFileName, out trainingModel);

            CostMatrix costMatrix = costMatrixSerializer.Deserialize(costMatrixFileName);

            // The split evaluator is the only part that sees the cost matrix; stop condition and
            // split iteration are fixed here and pruning is turned off.
            DecisionTreeBuilder treeBuilder = new DecisionTreeBuilder()
            {
                DistributionEvaluator = new QuinlanGainCostSensitive() { CostMatrix = costMatrix },
                StopCondition = new PureNodeStopCondition(),
                SplitIteratorProvider = new StandardSplitIteratorProvider(),
                PruneResult = false
            };

            // Patterns are not mined while each tree is being built (MinePatternsWhileBuildingTree
            // is false); the forest has 100 trees.
            RandomForestMiner miner = new RandomForestMiner()
            {
                DecisionTreeBuilder = treeBuilder,
                EPTester = new AlwaysTrue(),
                MinePatternsWhileBuildingTree = false,
                TreeCount = 100
            };

            // The class feature comes from the training file's model, so its class attribute
            // decides what the patterns contrast.
            IEnumerable<IEmergingPattern> patterns = miner.Mine(trainingModel, training, trainingModel.ClassFeature());

            return patterns.ToArray();
        }

        public CrispAndPartitionEvaluation Classification(IEmergingPattern[] patternsArray, string testingFileName, string trainingFileName, string costMatrixFileName)
        {
            ARFFSerializer serializer = new ARFFSerializer();
            CostMatrixSerializer costMatrixSerializer = new CostMatrixSerializer();

            InstanceModel trainingModel;
            // The training sample is reloaded because the classifier receives it as TrainingSample
            // alongside the patterns.
            IEnumerable<Instance> training = serializer.Deserialize(trainingFileName, out trainingModel);

            InstanceModel testingModel;
            IEnumerable<Instance> testing = serializer.Deserialize(testingFileName, out testingModel);

            CostMatrix costMatrix = costMatrixSerializer.Deserialize(costMatrixFileName);

            // Post-processors run in list order, each receiving the previous one's output, so the
            // cost matrix is applied to the raw scores before CostToAccuracyPostProcessor sees
            // them; swapping them changes the result.
            List<IClassificationPostProcessor> postProcessors = new List<IClassificationPostProcessor>()
                {
                    new ApplyCostPostProcessor() { CostMatrix = costMatrix },
                    new CostToAccuracyPostProcessor()
                };

            SumOfSupportEPClassifier classifier = new SumOfSupportEPClassifier();
            // Taken from the testing model; the expected labels below are read through this same
            // feature.
            Feature classFeature = testingModel.ClassFeature();
            classifier.Patterns = patternsArray;
            classifier.MinimalPatternSupport = 0;
            classifier.ClassFeature = classFeature;
            classifier.TrainingSample = training;

            List<double[]> result = new List<double[]>();

            double[] r;
            foreach (Instance instance in testing)
            {
                r = classifier.Classify(instance);
                foreach (IClassificationPostProcessor postProcessor in postProcessors)
                    r = postProcessor.Process(r);

                result.Add(r);
            }

            // Class values are cast to int to serve as indices into classValues, e.g. a stored 1.0
            // becomes 1; expected labels match result by position.
            List<int> expectedResult = testing.Select(x => (int)x[classFeature]).ToList();

            // The as-cast yields null when the class feature is not nominal, so a non-nominal
            // class attribute makes .Values throw.
            string[] classValues = (classFeature as NominalFeature).Values;

            CrispAndPartitionEvaluator evaluator = new CrispAndPartitionEvaluator();
            CrispAndPartitionEvaluation evaluationResult = evaluator.Evaluate(classValues, expectedResult, result);

            return evaluationResult;
        }
    }
}

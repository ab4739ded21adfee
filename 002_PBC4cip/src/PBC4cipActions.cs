using System;
using System.Collections.Generic;
using System.Linq;

using PBC4cip.Core;
using PBC4cip.Core.SupervisedClassifiers;
using PBC4cip.Core.SupervisedClassifiers.EmergingPatterns;
using PBC4cip.Core.SupervisedClassifiers.EmergingPatterns.Miners;
using PBC4cip.Core.SupervisedClassifiers.DecisionTrees.Builder;
using PBC4cip.Core.SupervisedClassifiers.DecisionTrees.DistributionEvaluators;
using PBC4cip.Core.SupervisedClassifiers.DecisionTrees.DistributionTesters;
using PBC4cip.Core.SupervisedClassifiers.DecisionTrees.SplitIteratorProviders;
using PBC4cip.Core.IO;
using PBC4cip.Core.SupervisedClassifiers.EmergingPatterns.Classifiers;
using PBC4cip.Core.SupervisedClassifiers.Evaluators.Measures;
using PBC4cip.Core.SupervisedClassifiers.Evaluators;
using PBC4cipClassifier = PBC4cip.Core.SupervisedClassifiers.EmergingPatterns.Classifiers.PBC4cip;

namespace PBC4cip
{
    /// <summary>
    /// This class has the necessary methods to make training and classification step.
    /// </summary>
    public class PBC4cipActions
    {
        /// <summary>
        /// This method makes the training step. So, it requests a dataset in ARFF format to have its patterns extracted.
        /// </summary>
        /// <param name="trainingFileName">The dataset in ARFF format</param>
        /// <returns>The patterns extracted</returns>
        public IEmergingPattern[] Training(String trainingFileName)
        {
            //Deserialization of training file and getting the instances.
            var arffSerializer = new ARFFSerializer();
            InstanceModel instanceModel;
            // The instance model returned here supplies the class feature that the patterns are
            // mined against.
            IEnumerable<Instance> training = arffSerializer.Deserialize(trainingFileName, out instanceModel);

            //Creating the Random Forest EP Miner.
            var randomForestMiner = new RandomForestMiner
            {
                DecisionTreeBuilder = new DecisionTreeBuilder
                {
                    DistributionEvaluator = new Hellinger(),
                    StopCondition = new PureNodeStopCondition(),
                    SplitIteratorProvider = new StandardSplitIteratorProvider(),
                    PruneResult = false
                },
                TreeCount = 100,
                EPTester = new AlwaysTrue(),
                MinePatternsWhileBuildingTree = false
            };

            //Starting the patterns mining
            var result = randomForestMiner.Mine(instanceModel, training, instanceModel.ClassFeature());

            //Transforming the patterns in array.
            return result.ToArray();
        }

        /// <summary>
        /// This method perform the classification of a test dataset in ARFF format using patterns extracted from a training dataset.
        /// </summary>
        /// <param name="patternsArray">The patterns extracted</param>
        /// <param name="testingFileName">A dataset for testing the classifier</param>
        /// <param name="trainingFileName">A dataset for training the classifier</param>
        /// <returns>The evaluation of the classification</returns>
        public CrispAndPartitionEvaluation Classification(IEmergingPattern[] patternsArray, String testingFileName, String trainingFileName)
        {
            //Starting the classification step
            //Deserialization of training file and getting the instances.
            var arffSerializer = new ARFFSerializer();
            InstanceModel instanceModel;
            IEnumerable<Instance> training = arffSerializer.Deserialize(trainingFileName, out instanceModel);
            // This overwrites instanceModel, so the class feature and its values come from the
            // testing file's header. Both files need the same class attribute with the same value
            // order, or the mined pattern classes and the class indices will not agree.
            IEnumerable<Instance> testingInstances = arffSerializer.Deserialize(testingFileName, out instanceModel);

            //Creating the necessary items for the PBC4cip classifier.
            PBC4cipClassifier classifier = new PBC4cipClassifier();
            Feature classFeature = instanceModel.ClassFeature();
            classifier.Patterns = patternsArray;
            classifier.MinimalPatternSupport = 0;
            classifier.ClassFeature = classFeature;
            classifier.TrainingSample = training;

             //Classification step
            List<double[]> result = new List<double[]>();
            // testingInstances is enumerated again below. Result must keep the same order as that
            // second pass, because the evaluator pairs entries by position.
            foreach (var item in testingInstances)
            {
                var classification = classifier.Classify(item);
                result.Add(classification);
            }

            //Step to help the output of the results.
            List<Int32> instances = testingInstances.Select(x => (Int32)x[classFeature]).ToList();
            // The as cast yields null for a non-nominal class feature, and reading Values then
            // throws a NullReferenceException, so the class must be nominal.
            String[] classValues = (classFeature as NominalFeature).Values;

            //Classification result to return.
            CrispAndPartitionEvaluator evaluator = new CrispAndPartitionEvaluator();
            // classValues, the actual class indices and the per-instance results are matched to
            // each other by position.
            var classificationResult = evaluator.Evaluate(classValues, instances, result);
            return classificationResult;
        }

    }
}

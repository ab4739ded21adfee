/*
 * Builds the tree recursively. Each call counts the classes of its instances and stops when the
 * stop condition accepts that count. Otherwise it scores every candidate split of the features
 * drawn for this node and recurses on the two sides of the best one. The evaluator, the stop
 * condition and the split provider must be set before Build is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PBC4cip.Core.SupervisedClassifiers.DecisionTrees.DistributionEvaluators;
using PBC4cip.Core.SupervisedClassifiers.DecisionTrees.DistributionTesters;
using PBC4cip.Core.SupervisedClassifiers.DecisionTrees.SplitIteratorProviders;
using PBC4cip.Core.SupervisedClassifiers.EmergingPatterns;

namespace PBC4cip.Core.SupervisedClassifiers.DecisionTrees.Builder
{
    /// <summary>
    /// Grows a binary decision tree, choosing at each node the best scored split of the features drawn for it.
    /// </summary>
    public class DecisionTreeBuilder
    {
        public IDistributionEvaluator DistributionEvaluator { get; set; }

        public IDistributionTester StopCondition { get; set; }

        public StandardSplitIteratorProvider SplitIteratorProvider { get; set; }

        public bool PruneResult { get; set; }

        /// <param name="drawFeatures">Gives the features to consider at each node.</param>
        public DecisionTreeNode Build(List<Instance> instances, Feature classFeature, Func<IEnumerable<Feature>> drawFeatures)
        {
            var node = new DecisionTreeNode { Distribution = instances.ClassDistribution(classFeature) };
            if (StopCondition.Test(node.Distribution))
                return node;

            // best stays null when no drawn feature yields a split, for example when all its
            // values are missing or equal, and then the node becomes a leaf.
            Item[] best = null;
            double bestScore = double.NegativeInfinity;
            // drawFeatures is called once per node, so a random draw gives each node its own set
            // of features.
            foreach (var feature in drawFeatures())
            {
                foreach (var split in SplitIteratorProvider.GetSplits(feature, instances, classFeature))
                {
                    double score = DistributionEvaluator.Evaluate(node.Distribution, split.LeftDistribution, split.RightDistribution);
                    // A strict comparison keeps the first split found among equal scores.
                    if (score > bestScore)
                    {
                        bestScore = score;
                        best = new[] { split.Left, split.Right };
                    }
                }
            }
            if (best == null)
                return node;

            foreach (var item in best)
            {
                // Each side filters this node's instances by its own item, so an instance missing
                // the split feature goes to neither child.
                var child = Build(instances.Where(item.IsMatch).ToList(), classFeature, drawFeatures);
                child.Item = item;
                node.Children.Add(child);
            }
            return node;
        }
    }
}

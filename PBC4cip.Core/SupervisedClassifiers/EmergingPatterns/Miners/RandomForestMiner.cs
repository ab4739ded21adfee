/*
 * Grows TreeCount trees on the same training list, with each node drawing its features at random.
 * Each tree is then walked from root to leaves, and every leaf becomes a candidate pattern. The
 * items on the path become the pattern's conditions, and the leaf's class counts divided by the
 * root's become its supports. A pattern is kept only if EPTester accepts its counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PBC4cip.Core.SupervisedClassifiers.DecisionTrees;
using PBC4cip.Core.SupervisedClassifiers.DecisionTrees.Builder;
using PBC4cip.Core.SupervisedClassifiers.DecisionTrees.DistributionTesters;

namespace PBC4cip.Core.SupervisedClassifiers.EmergingPatterns.Miners
{
    /// <summary>
    /// Mines the patterns of the leaves of a forest of decision trees, each grown on the whole training set
    /// drawing at random int(log2(features)) + 1 features at each node.
    /// </summary>
    public class RandomForestMiner
    {
        public DecisionTreeBuilder DecisionTreeBuilder { get; set; }

        public int TreeCount { get; set; }

        public IDistributionTester EPTester { get; set; }

        public bool MinePatternsWhileBuildingTree { get; set; }

        public IEnumerable<IEmergingPattern> Mine(InstanceModel model, IEnumerable<Instance> instances, Feature classFeature)
        {
            var training = instances.ToList();
            // The class feature is left out of the draw by comparing indexes.
            var features = model.Features.Where(feature => feature.Index != classFeature.Index).ToList();
            // For example, 10 features give log2(10) ≈ 3.32, truncated to 3, plus one, so 4
            // features per node; a single feature gives 1.
            int featureCount = (int)Math.Log2(features.Count) + 1;
            // One Random is shared by all trees and nodes, so each draw continues the same
            // sequence.
            var random = new Random();
            var patterns = new List<IEmergingPattern>();
            for (int i = 0; i < TreeCount; i++)
            {
                // Ordering by a fresh random key on each call shuffles the features, and Take
                // keeps the first featureCount of them.
                var root = DecisionTreeBuilder.Build(training, classFeature, () => features.OrderBy(feature => random.Next()).Take(featureCount));
                // The root's distribution holds the class totals of the whole training set, which
                // serve as the denominators of every leaf's supports.
                ReadPatterns(root, new List<Item>(), root.Distribution, patterns);
            }
            return patterns;
        }

        private void ReadPatterns(DecisionTreeNode node, List<Item> items, double[] classTotals, List<IEmergingPattern> patterns)
        {
            if (node.Children.Count == 0)
            {
                var pattern = new EmergingPattern
                {
                    Items = items,
                    Counts = node.Distribution,
                    Supports = node.Distribution.Select((count, c) => classTotals[c] > 0 ? count / classTotals[c] : 0).ToArray()
                };
                if (EPTester.Test(pattern.Counts))
                    patterns.Add(pattern);
                return;
            }
            foreach (var child in node.Children)
                ReadPatterns(child, items.Append(child.Item).ToList(), classTotals, patterns);
        }
    }
}

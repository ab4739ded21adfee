using System;
using System.Collections.Generic;
using System.Linq;
using PBC4cip.Core.SupervisedClassifiers.EmergingPatterns;

namespace PBC4cip.Core.SupervisedClassifiers.DecisionTrees.SplitIteratorProviders
{
    /// <summary>
    /// Gives the candidate binary splits of a feature with the count of instances per class on each side.
    /// An instance whose value is missing goes to neither side.
    /// </summary>
    public class StandardSplitIteratorProvider
    {
        public IEnumerable<(Item Left, Item Right, double[] LeftDistribution, double[] RightDistribution)> GetSplits(Feature feature, IEnumerable<Instance> instances, Feature classFeature)
        {
            var present = instances.Where(instance => !double.IsNaN(instance[feature])).ToList();
            double[] total = present.ClassDistribution(classFeature);
            if (feature is NominalFeature)
            {
                foreach (var group in present.GroupBy(instance => instance[feature]))
                {
                    double[] left = group.ClassDistribution(classFeature);
                    double[] right = total.Select((count, c) => count - left[c]).ToArray();
                    if (right.Sum() > 0)
                        yield return (new EqualThanItem { Feature = feature, Value = group.Key }, new DifferentThanItem { Feature = feature, Value = group.Key }, left, right);
                }
                yield break;
            }

            //One sweep over the instances sorted by the feature: each moves its class count from the right side to the left one.
            var sorted = present.ToArray();
            double[] values = sorted.Select(instance => instance[feature]).ToArray();
            Array.Sort(values, sorted);
            var sweepLeft = new double[total.Length];
            var sweepRight = (double[])total.Clone();
            for (int i = 0; i < sorted.Length - 1; i++)
            {
                int c = (int)sorted[i][classFeature];
                sweepLeft[c]++;
                sweepRight[c]--;
                double value = values[i], next = values[i + 1];
                if (value != next)
                {
                    double threshold = (value + next) / 2;
                    yield return (new LessOrEqualThanItem { Feature = feature, Value = threshold }, new GreaterThanItem { Feature = feature, Value = threshold },
                        (double[])sweepLeft.Clone(), (double[])sweepRight.Clone());
                }
            }
        }
    }
}

using System.Collections.Generic;
using System.Linq;

namespace PBC4cip.Core.SupervisedClassifiers.EmergingPatterns.Classifiers
{
    /// <summary>
    /// Scores each class by the supports of the patterns that match an instance, times a weight of the class.
    /// </summary>
    public abstract class EmergingPatternClassifier
    {
        private double[] classWeights;

        public IEnumerable<IEmergingPattern> Patterns { get; set; }

        public double MinimalPatternSupport { get; set; }

        public Feature ClassFeature { get; set; }

        public IEnumerable<Instance> TrainingSample { get; set; }

        /// <returns>One score per class value, adding up to 1, or zeros where no pattern matches.</returns>
        public double[] Classify(Instance instance)
        {
            if (classWeights == null)
                classWeights = ComputeClassWeights();
            var scores = new double[classWeights.Length];
            foreach (var pattern in Patterns.Where(pattern => pattern.IsMatch(instance)))
            {
                for (int c = 0; c < scores.Length; c++)
                    if (pattern.Supports[c] >= MinimalPatternSupport)
                        scores[c] += pattern.Supports[c];
            }
            for (int c = 0; c < scores.Length; c++)
                scores[c] *= classWeights[c];
            double sum = scores.Sum();
            return sum > 0 ? scores.Select(score => score / sum).ToArray() : scores;
        }

        protected abstract double[] ComputeClassWeights();
    }

    /// <summary>
    /// Weights each class by (1 - its share of the training sample) / (the sum of its supports over all the patterns),
    /// so that a minority class is not outvoted by the many patterns of a majority one.
    /// </summary>
    public class PBC4cip : EmergingPatternClassifier
    {
        protected override double[] ComputeClassWeights()
        {
            double[] counts = TrainingSample.ClassDistribution(ClassFeature);
            double total = counts.Sum();
            return counts.Select((count, c) =>
            {
                double supports = Patterns.Sum(pattern => pattern.Supports[c]);
                return supports > 0 ? (1 - count / total) / supports : 0;
            }).ToArray();
        }
    }

    /// <summary>
    /// Scores each class by the plain sum of the supports of the matching patterns.
    /// </summary>
    public class SumOfSupportEPClassifier : EmergingPatternClassifier
    {
        protected override double[] ComputeClassWeights()
        {
            return Enumerable.Repeat(1.0, ((NominalFeature)ClassFeature).Values.Length).ToArray();
        }
    }
}

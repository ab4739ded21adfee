using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PBC4cip.Core.SupervisedClassifiers.Evaluators
{
    public class CrispAndPartitionEvaluator
    {
        /// <summary>
        /// Counts each instance at [expected class, predicted class], the predicted one being that of the highest score (the first on a tie).
        /// </summary>
        public CrispAndPartitionEvaluation Evaluate(string[] classValues, List<int> expected, List<double[]> results)
        {
            var matrix = new ConfusionMatrix(classValues);
            for (int i = 0; i < expected.Count; i++)
                matrix.Matrix[expected[i], Array.IndexOf(results[i], results[i].Max())]++;
            return new CrispAndPartitionEvaluation { ConfusionMatrix = matrix };
        }
    }

    public class CrispAndPartitionEvaluation
    {
        public ConfusionMatrix ConfusionMatrix { get; set; }
    }

    public class BasicEvaluation
    {
        public double TPrate { get; set; }

        public double FPrate { get; set; }
    }

    /// <summary>
    /// Counts of the instances by [actual class, predicted class].
    /// </summary>
    public class ConfusionMatrix
    {
        public ConfusionMatrix(string[] classValues)
        {
            ClassValues = classValues;
            Matrix = new int[classValues.Length, classValues.Length];
        }

        public string[] ClassValues { get; }

        public int[,] Matrix { get; }

        /// <summary>
        /// The rates of the given class, positive, against all the others, negative.
        /// </summary>
        public BasicEvaluation ComputeBasicEvaluation(int positiveClass)
        {
            var classes = Enumerable.Range(0, ClassValues.Length);
            double tp = Matrix[positiveClass, positiveClass];
            double fn = classes.Sum(predicted => Matrix[positiveClass, predicted]) - tp;
            double fp = classes.Sum(actual => Matrix[actual, positiveClass]) - tp;
            double tn = Matrix.Cast<int>().Sum() - tp - fn - fp;
            return new BasicEvaluation { TPrate = tp / (tp + fn), FPrate = fp / (fp + tn) };
        }

        /// <summary>
        /// WEKA's layout: a header of class letters, then per actual class its counts and its letter and value.
        /// </summary>
        public override string ToString()
        {
            int width = Matrix.Cast<int>().DefaultIfEmpty().Max().ToString().Length + 1;
            var text = new StringBuilder();
            for (int i = 0; i < ClassValues.Length; i++)
                text.Append(Letter(i).PadLeft(width));
            text.Append("   <-- classified as\n");
            for (int actual = 0; actual < ClassValues.Length; actual++)
            {
                for (int predicted = 0; predicted < ClassValues.Length; predicted++)
                    text.Append(Matrix[actual, predicted].ToString().PadLeft(width));
                text.AppendFormat(" | {0} = {1}\n", Letter(actual), ClassValues[actual]);
            }
            return text.ToString();
        }

        private static string Letter(int index)
        {
            return ((char)('a' + index)).ToString();
        }
    }
}

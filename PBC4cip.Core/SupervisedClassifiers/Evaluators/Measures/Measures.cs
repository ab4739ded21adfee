namespace PBC4cip.Core.SupervisedClassifiers.Evaluators.Measures
{
    public static class AUCMeasure
    {
        /// <summary>
        /// (1 + TPrate - FPrate) / 2 of the given class.
        /// </summary>
        public static double AUC_Measure(ConfusionMatrix matrix, int positiveClass)
        {
            var evaluation = matrix.ComputeBasicEvaluation(positiveClass);
            return (1 + evaluation.TPrate - evaluation.FPrate) / 2;
        }
    }

    public static class CostMatrixMeasure
    {
        /// <summary>
        /// The sum of the counts of the confusion matrix, each times its cost.
        /// </summary>
        public static double TotalCost(ConfusionMatrix matrix, CostMatrix costMatrix)
        {
            double total = 0;
            for (int actual = 0; actual < matrix.ClassValues.Length; actual++)
                for (int predicted = 0; predicted < matrix.ClassValues.Length; predicted++)
                    total += matrix.Matrix[actual, predicted] * costMatrix[actual, predicted];
            return total;
        }
    }
}

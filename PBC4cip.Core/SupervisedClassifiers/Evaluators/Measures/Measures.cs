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
}

/*
 * Predicts with only the item-based path of CFPrediction, on column sc*RANK+sl of the user's row;
 * o is not used.
 */
namespace LUCS_Evaluation
{
    class iPCCPrediction : CFPrediction
    {
        public iPCCPrediction(double[,] source, bool[,] mask, double[,,,] real)
            : base(source, mask, real)
        {
        }

        public override double predictionInPoint(int u, int o, int sc, int sl)
        {
            //calculate CF-predictions using item-based approach
            return calculateServicesImpact(u, (sc*RANK)+sl, statisticsOtherModel, maskTheirModel);
        }
    }
}

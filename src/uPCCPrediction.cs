/*
 * Predicts with only the user-based path of CFPrediction, on column sc*RANK+sl of the user's row;
 * o is not used.
 */
namespace LUCS_Evaluation
{
    class uPCCPrediction : CFPrediction
    {
        public uPCCPrediction(double[,] source, bool[,] mask, double[,,,] real)
            : base(source, mask, real)
        {
        }

        public override double predictionInPoint(int u, int o, int sc, int sl)
        {
            //calculate CF-predictions using user-based approach
            return calculateUsersImpact(u, (sc*RANK) + sl, statisticsOtherModel, maskTheirModel);
        }
    }
}

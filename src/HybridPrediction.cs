/*
 * Blends the user-based and item-based predictions of CFPrediction on column sc*RANK+sl; o is not
 * used.
 */
namespace LUCS_Evaluation
{
    class HybridPrediction : CFPrediction
    {
        public HybridPrediction(double[,] source, bool[,] mask, double[,,,] real)
            : base(source, mask, real)
        {
        }

        public override double predictionInPoint(int u, int o, int sc, int sl)
        {
            double itemToItem = calculateServicesImpact(u, (sc * RANK)+sl, statisticsOtherModel, maskTheirModel);
            double userToUser = calculateUsersImpact(u, (sc * RANK)+sl, statisticsOtherModel, maskTheirModel);
            double prediction;
            // When either prediction is exactly 0 the other is used alone; otherwise lambda 0.5,
            // user 0.9 and item 0.7 give 0.8.
            if (itemToItem == 0) { prediction = userToUser; }
            else if (userToUser == 0) { prediction = itemToItem; }
            else
            {
                //calculate CF-predictions using hybrid approach
                prediction = lambda * userToUser + ((1 - lambda) * itemToItem);
            }
            //make sure availability is <=1
            if (prediction > 1) { prediction = 1; }

            return prediction;
        }
    }
}

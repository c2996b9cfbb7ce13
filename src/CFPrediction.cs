/*
 * Predicts a missing availability value in a users-by-services matrix using Pearson-correlation
 * collaborative filtering. It can predict from similar services (item-based) or from similar users
 * (user-based). When the mask marks a cell as known, the stored value is returned. Otherwise the
 * target is correlated against every other column or row, only positive correlations are kept, and
 * the target's mean is shifted by the similarity-weighted deviations of up to topkI or topkU
 * neighbours. Subclasses choose the path in predictionInPoint, and calculateMAE and calculateRMSE
 * score those predictions against the four-dimensional array passed as real.
 */
using System;
using System.Collections;

namespace LUCS_Evaluation
{
    class CFPrediction : GenericPrediction
    {
        /// <summary>
        /// Blend weight given to the user-based prediction in the hybrid subclass; the item-based
        /// part gets 1 - lambda.
        /// </summary>
        protected double lambda = 0.5;
        protected int topkU = 6;//classic 6 (30%)
        protected int topkI = 10;//classic 10
        /// <summary>
        /// Ground truth indexed by the four prediction coordinates; only the error methods read it.
        /// The constructor replaces this initial allocation with the caller's array.
        /// </summary>
        protected double[, , ,] statisticsMyModel = new double[RANK, RANK, RANK, RANK];
        /// <summary>
        /// Rows are users and columns are services flattened into RANK*RANK slots; subclasses
        /// address a column as sc*RANK+sl, so with RANK 4, sc 2 and sl 3 map to column 11.
        /// </summary>
        protected double[,] statisticsOtherModel = new double[RANK, RANK*RANK];
        /// <summary>
        /// True where the matching cell of statisticsOtherModel holds an observed value; every
        /// average and similarity below reads only such cells.
        /// </summary>
        protected bool[,] maskTheirModel = new bool[RANK, RANK*RANK];
        /// <summary>
        /// Keeps references to the caller's arrays, so later changes made through them are seen
        /// here; the loops assume source and mask are RANK by RANK*RANK.
        /// </summary>
        public CFPrediction(double[,] source, bool[,] mask, double[,,,] real)
        {
            statisticsOtherModel = source;
            maskTheirModel = mask;
            statisticsMyModel = real;
        }

        /// <summary>
        /// Item-based prediction for one user and one flattened service column.
        /// </summary>
        protected double calculateServicesImpact(int user, int currentService, double[,] source, bool[,] mask)
        {
            // Known cells come back unchanged, so the costly neighbour search runs only for
            // unobserved cells.
            if (mask[user, currentService]) { return source[user, currentService]; }
            else
            {
                double total = 0;
                double[] simNeighbors = new double[RANK*RANK];
                double totalSimilarity = 0;
                for (int s = 0; s < RANK*RANK; s++)
                {
                    if (currentService != s)
                    {
                        simNeighbors[s] = calculateServicesSimilarity(currentService, s, source, mask);
                        // Non-positive correlations and the target column itself get -1, which the
                        // neighbour loop treats as a skip marker.
                        if (simNeighbors[s] <= 0) { simNeighbors[s] = -1; }
                    }
                    else { simNeighbors[s] = -1; }
                }

                // sorted holds column indexes in the order produced by sortSimilarity; the loop
                // below reads neighbours through it.
                int[] sorted = sortSimilarity(simNeighbors, RANK*RANK);
                int counter = 0;
                double bi = this.averageServiceAvailability(currentService, source, mask);
                for (int s = 0; s < RANK*RANK; s++)
                {
                    // Stops after topkI usable neighbours; neighbours the user has not observed
                    // are passed over without counting.
                    if (counter == topkI) { break; }
                    if (simNeighbors[s] != -1 && mask[user, sorted[s]])
                    {
                        counter++;
                        totalSimilarity += simNeighbors[s];
                        double bj = this.averageServiceAvailability(sorted[s], source, mask);
                        total += (simNeighbors[s] * (source[user, sorted[s]] - bj));
                    }
                }

                // With no usable neighbour the column mean is returned. Example: bi 0.8, weights
                // 0.5 and 1.0, user values 0.1 above and 0.2 below their column means give total
                // -0.15 and totalSimilarity 1.5, so 0.8 - 0.1 = 0.7.
                if (totalSimilarity == 0) { return bi; }
                else { return bi + total / totalSimilarity; }
            }
        }

        /// <summary>
        /// Pearson correlation of two service columns over the users who observed both; each column
        /// mean is taken over all of its observed users, not only the shared ones.
        /// </summary>
        protected double calculateServicesSimilarity(int currentService, int service, double[,] source, bool[,] mask)
        {
            double biavg = averageServiceAvailability(currentService, source, mask);
            double bjavg = averageServiceAvailability(service, source, mask);
            double sim = -1;
            double numerator = 0;
            double denominator1 = 0;
            double denominator2 = 0;
            for (int i = 0; i < RANK; i++)
            {
                if (mask[i, currentService] && mask[i, service])
                {
                    double up = source[i, currentService] - biavg;
                    double low = source[i, service] - bjavg;
                    numerator += up*low;
                    denominator1 += up * up;
                    denominator2 += low*low;
                }
            }

            // If no user observed both columns, or either side's deviations are all zero, sim
            // stays -1.
            if (denominator1 != 0 && denominator2 != 0)
            {
                sim = numerator / (Math.Sqrt(denominator1) * Math.Sqrt(denominator2));
            }

            return sim;
        }

        /// <summary>
        /// Mean of the observed cells in one service column; 0 when no user has observed it.
        /// </summary>
        protected double averageServiceAvailability(int service, double[,] source, bool[,] mask)
        {
            double avg = 0;
            int numOfAvailabilities = 0;
            double total = 0;
            for (int i = 0; i < RANK; i++)
            {
                if (mask[i, service])
                {
                    total = total + source[i, service];
                    numOfAvailabilities++;
                }
            }
            if (numOfAvailabilities == 0) { return avg; }
            else { return total / numOfAvailabilities; }
        }

        /// <summary>
        /// User-based counterpart of calculateServicesImpact: same steps over rows, capped at topkU
        /// neighbours, with user means in place of service means.
        /// </summary>
        protected double calculateUsersImpact(int currentUser, int service, double[,] source, bool[,] mask)
        {
            if (mask[currentUser, service]) { return source[currentUser, service]; }
            else
            {
                double total = 0;
                double[] simNeighbors = new double[RANK];
                double totalSimilarity = 0;
                for (int u = 0; u < RANK; u++)
                {
                    if (currentUser != u)
                    {
                        simNeighbors[u] = calculateUserSimilarity(currentUser, u, source, mask);
                        if (simNeighbors[u] <= 0) { simNeighbors[u] = -1; }
                    }
                    else { simNeighbors[u] = -1; }
                }

                int[] sorted = sortSimilarity(simNeighbors, RANK);
                int counter = 0;
                double aiavg = this.averageUserAvailability(currentUser, source, mask);
                for (int u = 0; u < RANK; u++)
                {
                    if (counter == topkU) { break; }
                    // A neighbour counts only if its correlation was positive and it has observed
                    // the target column.
                    if (simNeighbors[u] != -1 && mask[sorted[u], service])
                    {
                        counter++;
                        totalSimilarity += simNeighbors[u];
                        double ajavg = this.averageUserAvailability(sorted[u], source, mask);
                        total += (simNeighbors[u] * (source[sorted[u], service] - ajavg));
                    }
                }
                if (totalSimilarity == 0) { return aiavg; }
                else { return aiavg + total / totalSimilarity; }
            }
        }

        /// <summary>
        /// Pearson correlation of two users over the columns both have observed; -1 when there is
        /// no overlap or either side has zero variance.
        /// </summary>
        protected double calculateUserSimilarity(int currentUser, int user, double[,] source, bool[,] mask)
        {
            double aiavg = averageUserAvailability(currentUser, source, mask);
            double ajavg = averageUserAvailability(user, source, mask);
            double sim = -1;
            double numerator = 0;
            double denominator1 = 0;
            double denominator2 = 0;
            for (int i = 0; i < RANK*RANK; i++)
            {
                if (mask[currentUser, i] && mask[user, i])
                {
                    double up = source[currentUser, i] - aiavg;
                    double low = source[user, i] - ajavg;
                    numerator += up*low;
                    denominator1 += up * up;
                    denominator2 += low * low;
                }
            }

            if (denominator1 != 0 && denominator2 != 0)
            {
                sim = numerator / (Math.Sqrt(denominator1) * Math.Sqrt(denominator2));
            }

            return sim;
        }

        /// <summary>
        /// Mean of a user's observed cells across all RANK*RANK columns; 0 for a user with none.
        /// </summary>
        protected double averageUserAvailability(int user, double[,] source, bool[,] mask)
        {
            double avg = 0;
            int numOfAvailabilities = 0;
            double total = 0;
            for (int i = 0; i < RANK*RANK; i++)
            {
                if (mask[user, i])
                {
                    total = total + source[user, i];
                    numOfAvailabilities++;
                }
            }
            if (numOfAvailabilities == 0) { return avg; }
            else { return total / numOfAvailabilities; }
        }

        /// <summary>
        /// Each test entry is an int that convertToIndexes turns into the four coordinates used
        /// both for the prediction and for the true value; misses counts every entry. Errors 0.1
        /// and 0.3 give 0.2.
        /// </summary>
        public override double calculateMAE(ArrayList testingSet)
        {
            int misses = 0;
            double error = 0;
            foreach (int current in testingSet)
            {
                int[] indexes = convertToIndexes(current);
                double prediction = predictionInPoint(indexes[0], indexes[1], indexes[2], indexes[3]);
                error += Math.Abs(prediction - statisticsMyModel[indexes[0], indexes[1], indexes[2], indexes[3]]);
                misses++;
            }
            // An empty test set yields 0 instead of dividing by zero.
            if (misses == 0) { return 0; }
            return error / misses;
        }

        /// <summary>
        /// Same loop with squared errors: 0.1 and 0.3 give sqrt((0.01 + 0.09) / 2) ≈ 0.224, above
        /// the MAE because squaring weights the larger error more.
        /// </summary>
        public override double calculateRMSE(ArrayList testingSet)
        {
            int misses = 0;
            double error = 0;
            foreach (int current in testingSet)
            {
                int[] indexes = convertToIndexes(current);
                double prediction = predictionInPoint(indexes[0], indexes[1], indexes[2], indexes[3]);
                error += Math.Pow(prediction - statisticsMyModel[indexes[0], indexes[1], indexes[2], indexes[3]], 2);
                misses++;
            }
            if (misses == 0) { return 0; }
            return Math.Sqrt(error / misses);
        }
    }
}

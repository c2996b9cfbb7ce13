/*
 * Predicts values in a four-axis grid of RANK entries per axis, indexed [uLoc, overload, sClass,
 * sLoc], using only the entries its mask marks true, and measures prediction error.
 * predictionInPoint averages four per-axis estimates. Each estimate correlates the target's slice
 * with the other slices on that axis, keeps up to topk neighbours above simBarier that are known
 * at the point, and blends their values scaled by slice means. A point with any index of -1 goes
 * to SomethingIsMissing, a plain mean over the hidden axes. The error methods decode test keys
 * into indexes, optionally hide axes or shift indexes, then compare with the stored value at the
 * true indexes.
 */
using System;
using System.Linq;
using System.Collections;

namespace LUCS_Evaluation
{
    /// <summary>
    /// Every loop here runs 0..RANK-1 on each axis, so both arrays given to the constructor need at
    /// least RANK entries per axis.
    /// </summary>
    class LUCSPrediction : GenericPrediction
    {
        /// <summary>
        /// Grid of values, replaced in the constructor by the caller's array. The estimators read
        /// it as data, and the error methods read it as the expected value at each test point.
        /// </summary>
        protected double[, , ,] statisticsMyModel = new double[RANK, RANK, RANK, RANK];
        /// <summary>
        /// True where the matching statisticsMyModel entry may be used; every average, correlation
        /// and neighbour lookup skips false entries.
        /// </summary>
        protected bool[, , ,] maskMyModel = new bool[RANK, RANK, RANK, RANK];
        /// <summary>
        /// When false, the averages and correlations along the uLoc, sClass and sLoc axes read only
        /// overload layer 0, and the overload estimator compares only against overload 0.
        /// </summary>
        private bool loadIntensity = false;

        /// <summary>
        /// Largest number of neighbours any one per-axis estimator blends; neighbours with no known
        /// value at the target point do not count toward it.
        /// </summary>
        private int topk = 3;
        /// <summary>
        /// Correlations at or below this value are replaced by 2, the marker for "not a neighbour",
        /// which no correlation reaches.
        /// </summary>
        private double simBarier = 0.5;

        /// <summary>
        /// Stores the given arrays by reference, so later changes by the caller show up in every
        /// prediction; nothing is copied or checked.
        /// </summary>
        public LUCSPrediction(double[, , ,] source, bool[, , ,] mask, bool loadIntensity)
        {
            this.statisticsMyModel = source;
            this.maskMyModel = mask;
            this.loadIntensity = loadIntensity;
        }

        /// <summary>
        /// Estimates the value at a point from other service locations: it correlates location
        /// currentServiceLoc with each other location, then blends the point's values at the
        /// best-correlated locations. The other three Impact methods follow the same steps on their
        /// own axis.
        /// </summary>
        protected double calculateSimServicesLocationImpact(int uLoc, int overload, int sClass, int currentServiceLoc, double[, , , ] source, bool[, , , ] mask)
        {
            // A known point needs no estimate, so predictionInPoint gets the stored value back
            // from this axis.
            if (mask[uLoc, overload, sClass, currentServiceLoc])
                return source[uLoc, overload, sClass, currentServiceLoc];

            double predictedResult = 0;
            double[] similarity = new double[RANK];
            double sumSim = 0;

            // Every slot gets either a correlation above simBarier or the marker 2, so after
            // sorting the markers lead and real neighbours follow in falling order.
            for (int sLoc = 0; sLoc < RANK; sLoc++)
            {
                if (currentServiceLoc != sLoc)
                {
                    similarity[sLoc] = calculateServLocSimilarity(currentServiceLoc, sLoc, source, mask);
                    // The value 2 marks both this location itself and weak neighbours.
                    if (similarity[sLoc] <= simBarier)
                        similarity[sLoc] = 2;
                }
                else
                {
                    similarity[sLoc] = 2;
                }
            }

            // Sorts similarity in place, largest first, and returns where each slot came from:
            // afterwards similarity[i] belongs to location indexes[i]. Example: {2, 0.8, 2, 0.9,
            // 2, 0.6, 2} becomes four 2s followed by 0.9, 0.8, 0.6, with indexes ending 3, 1, 5.
            int[] indexes = sortSimilarity(similarity, RANK);

            //we take just the highest correlations
            int steps = 0;
            // Mean of all known values at the target location; it rescales neighbour values and is
            // the fallback when no neighbour qualifies.
            double averageCurrentSLoc = this.averageServLocAvailability(currentServiceLoc, source, mask);
            for (int i = 0; i < RANK; i++)
            {
                // Stops as soon as topk neighbours have contributed.
                if (steps == this.topk)
                    break;

                // Skips the markers and any neighbour with no known value at the same uLoc,
                // overload and sClass. A strong neighbour missing that value is passed over for
                // the next one.
                if ((similarity[i] != 2) && mask[uLoc, overload, sClass, indexes[i]])
                {
                    steps++;
                    sumSim += similarity[i];
                    double averageMyService = this.averageServLocAvailability(indexes[i], source, mask);
                    double serviceAvailability = source[uLoc, overload, sClass, indexes[i]];
                    // Each neighbour's value is scaled by the ratio of location means before
                    // weighting. Example: similarity 0.9, value 0.6, neighbour mean 0.5 and target
                    // mean 0.4 add 0.9 × 0.6 × 0.4 / 0.5 = 0.432; used alone this gives 0.432 /
                    // 0.9 = 0.48.
                    predictedResult += similarity[i] * serviceAvailability * averageCurrentSLoc / averageMyService;

                }
            }

            // Every weight used exceeds simBarier and is positive, so a zero sum means no
            // neighbour was used. The location mean then stands in, and it is 0 if the location
            // has no known values.
            if (sumSim == 0)
                return averageCurrentSLoc;

            // Weighted mean, divided by the summed weights of the neighbours actually used, not of
            // all candidates.
            return predictedResult / sumSim;
        }

        /// <summary>
        /// Pearson correlation between two service-location slices over the points known in both.
        /// The result lies in -1..1, or is -1 when it cannot be formed.
        /// </summary>
        protected double calculateServLocSimilarity(int currentServiceLoc, int sLoc, double[, , , ] source, bool[, , , ] mask)
        {
            // These means cover every known entry of each location, not only the shared ones, so
            // deviations over the shared points need not sum to zero.
            double averageCurrentSLoc = this.averageServLocAvailability(currentServiceLoc, source, mask);
            double averageSLoc = this.averageServLocAvailability(sLoc, source, mask);

            // Stays -1 when there are no shared points or either side is constant over them. Being
            // below simBarier, the caller then drops the pair.
            double result = -1;
            double numerator = 0;
            double denTarget = 0;
            double denComp = 0;


            for (int user = 0; user < RANK; user++)
            {
                // Runs overload 0 only unless loadIntensity is true.
                for (int overload = 0; (overload < RANK) && (this.loadIntensity || (overload < 1)); overload++)
                {
                    for (int sClass = 0; sClass < RANK; sClass++)
                    {
                        // Only points known in both locations enter the sums.
                        if (mask[user, overload, sClass, sLoc] && mask[user, overload, sClass, currentServiceLoc])
                        {
                            double serviceAdjusted = source[user, overload, sClass, currentServiceLoc] - averageCurrentSLoc;
                            double serviceAux = source[user, overload, sClass, sLoc] - averageSLoc;
                            numerator += serviceAdjusted * serviceAux;
                            denTarget += serviceAdjusted * serviceAdjusted;
                            denComp += serviceAux * serviceAux;
                        }
                    }
                }
            }

            // Both sums must be nonzero to divide, and then the result is the cosine between the
            // two deviation vectors. Example: deviations (1, -1) and (2, -2) give 4 / (√2 × √8) =
            // 1.
            if (denTarget != 0 && denComp != 0)
            {
                result = numerator / (Math.Sqrt(denTarget) * Math.Sqrt(denComp));
            }

            return result;

        }

        /// <summary>
        /// Mean of the known values at one service location, over every uLoc and sClass and the
        /// overload layers that loadIntensity allows.
        /// </summary>
        protected double averageServLocAvailability(int sLoc, double[, , , ] source, bool[, , , ] mask)
        {
            double result = 0;
            int cont = 0;
            double average = 0;

            for (int user = 0; user < RANK; user++)
            {
                for (int overload = 0; (overload < RANK) && (this.loadIntensity || (overload < 1)); overload++)
                {
                    for (int sClass = 0; sClass < RANK; sClass++)
                    {

                        if (mask[user, overload, sClass, sLoc])
                        {
                            average += source[user, overload, sClass, sLoc];
                            cont++;
                        }
                    }
                }

            }
            // A location with no known values gives 0 instead of dividing by zero.
            if (cont != 0)
                result = average / cont;

            return result;
        }

        /// <summary>
        /// Same estimate as calculateSimServicesLocationImpact, but along the service-class axis:
        /// it compares class currentClass with the other classes and reads neighbours at the same
        /// uLoc, overload and sLoc.
        /// </summary>
        protected double calculateSimClassesImpact(int uLoc, int overload, int currentClass, int sLoc, double[, , , ] source, bool[, , , ] mask)
        {
            if (mask[uLoc, overload, currentClass, sLoc])
                return source[uLoc, overload, currentClass, sLoc];

            double predictedResult = 0;
            double[] similarity = new double[RANK];
            double sumSim = 0;

            for (int sClass = 0; sClass < RANK; sClass++)
            {
                if (currentClass != sClass)
                {
                    similarity[sClass] = calculateClassesSimilarity(currentClass, sClass, source, mask);
                    if (similarity[sClass] <= simBarier)
                        similarity[sClass] = 2;
                }
                else
                {
                    similarity[sClass] = 2;
                }
            }

            int[] indexes = sortSimilarity(similarity, RANK);

            //we take just the highest correlations
            int steps = 0;
            // Class mean over known entries; it rescales neighbour values and is the fallback.
            double averageCurrentClass = this.averageClassAvailability(currentClass, source, mask);
            for (int i = 0; i < RANK; i++)
            {
                if (steps == this.topk)
                    break;

                // A neighbour class contributes only if it is known at this exact uLoc, overload
                // and sLoc.
                if ((similarity[i] != 2) && mask[uLoc, overload, indexes[i], sLoc])
                {
                    steps++;
                    sumSim += similarity[i];
                    double averageMyService = this.averageClassAvailability(indexes[i], source, mask);
                    double serviceAvailability = source[uLoc, overload, indexes[i], sLoc];
                    predictedResult += similarity[i] * serviceAvailability * averageCurrentClass / averageMyService;

                }
            }

            // Falls back to the class mean, which is 0 for a class with no known values.
            if (sumSim == 0)
                return averageCurrentClass;

            return predictedResult / sumSim;
        }

        /// <summary>
        /// Pearson correlation of two class slices over the uLoc, overload and sLoc points known in
        /// both; -1 when it cannot be formed.
        /// </summary>
        protected double calculateClassesSimilarity(int currentClass, int sClass, double[, , , ] source, bool[, , , ] mask)
        {
            double averageCurrentClass = this.averageClassAvailability(currentClass, source, mask);
            double averageSClass = this.averageClassAvailability(sClass, source, mask);

            double result = -1;
            double numerator = 0;
            double denTarget = 0;
            double denComp = 0;


            for (int user = 0; user < RANK; user++)
            {
                for (int overload = 0; (overload < RANK) && (this.loadIntensity || (overload < 1)); overload++)
                {
                    for (int sLoc = 0; sLoc < RANK; sLoc++)
                    {

                        if (mask[user, overload, sClass, sLoc] && mask[user, overload, currentClass, sLoc])
                        {
                            double serviceAdjusted = source[user, overload, currentClass, sLoc] - averageCurrentClass;
                            double serviceAux = source[user, overload, sClass, sLoc] - averageSClass;
                            numerator += serviceAdjusted * serviceAux;
                            denTarget += serviceAdjusted * serviceAdjusted;
                            denComp += serviceAux * serviceAux;
                        }
                    }
                }
            }


            if (denTarget != 0 && denComp != 0)
            {
                result = numerator / (Math.Sqrt(denTarget) * Math.Sqrt(denComp));
            }

            return result;

        }

        /// <summary>
        /// Mean of the known values for one class over every uLoc and sLoc and the overload layers
        /// that loadIntensity allows.
        /// </summary>
        protected double averageClassAvailability(int sClass, double[, , , ] source, bool[, , , ] mask)
        {
            double result = 0;
            int cont = 0;
            double average = 0;

            for (int user = 0; user < RANK; user++)
            {
                for (int overload = 0; (overload < RANK) && (this.loadIntensity || (overload < 1)); overload++)
                {
                    for (int sLoc = 0; sLoc < RANK; sLoc++)
                    {

                        if (mask[user, overload, sClass, sLoc])
                        {
                            average += source[user, overload, sClass, sLoc];
                            cont++;
                        }
                    }
                }

            }
            if (cont != 0)
                result = average / cont;

            return result;
        }

        /// <summary>
        /// Estimate along the overload axis. Unlike the other three, its candidate neighbours are
        /// also limited by loadIntensity.
        /// </summary>
        protected double calculateSimOverloadsImpact(int uLoc, int currentOverload, int sClass, int sLoc, double[, , , ] source, bool[, , , ] mask)
        {
            if (mask[uLoc, currentOverload, sClass, sLoc])
                return source[uLoc, currentOverload, sClass, sLoc];

            double predictedResult = 0;
            double[] similarity = new double[RANK];
            double sumSim = 0;

            // Entries the loop skips stay 0, which is not the marker 2. They only remain out of
            // use because the loop below reads just index 0.
            for (int overload = 0; (overload < RANK) && (this.loadIntensity || (overload < 1)); overload++)
            {
                if (currentOverload != overload)
                {
                    similarity[overload] = calculateOverloadsSimilarity(currentOverload, overload, source, mask);
                    if (similarity[overload] <= simBarier)
                        similarity[overload] = 2;
                }
                else
                {
                    similarity[overload] = 2;
                }

            }

            // With loadIntensity false, slot 0 holds either a correlation above simBarier or 2
            // while the rest hold 0, so the sort leaves overload 0 at position 0.
            int[] indexes = sortSimilarity(similarity, RANK);

            //we take just the highest correlations
            int steps = 0;
            double averageCurrentOverload = this.averageOverloadAvailability(currentOverload, source, mask);
            // Reads only position 0 when loadIntensity is false. If currentOverload is 0, nothing
            // qualifies and the overload mean is returned; otherwise overload 0 is the one
            // possible neighbour.
            for (int i = 0; (i < RANK) && (this.loadIntensity || (i < 1)); i++)
            {
                if (steps == this.topk)
                    break;

                if ((similarity[i] != 2) && mask[uLoc, indexes[i], sClass, sLoc])
                {
                    steps++;
                    double averageMyService = this.averageOverloadAvailability(indexes[i], source, mask);
                    sumSim += similarity[i];
                    double serviceAvailability = source[uLoc, indexes[i], sClass, sLoc];
                    predictedResult += similarity[i] * serviceAvailability * averageCurrentOverload / averageMyService;
                }

            }

            // No neighbour used: returns the mean of the target overload layer.
            if (sumSim == 0)
                return averageCurrentOverload;

            return predictedResult / sumSim;
        }

        /// <summary>
        /// Correlates two overload layers over every uLoc, sClass and sLoc known in both.
        /// loadIntensity does not apply here because the arguments fix the two layers.
        /// </summary>
        protected double calculateOverloadsSimilarity(int currentOverload, int overload, double[, , , ] source, bool[, , , ] mask)
        {
            double averageCurrentOverload = this.averageOverloadAvailability(currentOverload, source, mask);
            double averageOverload = this.averageOverloadAvailability(overload, source, mask);

            double result = -1;
            double numerator = 0;
            double denTarget = 0;
            double denComp = 0;


            for (int user = 0; user < RANK; user++)
            {
                for (int sClass = 0; sClass < RANK; sClass++)
                {
                    for (int sLoc = 0; sLoc < RANK; sLoc++)
                    {

                        if (mask[user, currentOverload, sClass, sLoc] && mask[user, overload, sClass, sLoc])
                        {
                            double serviceAdjusted = source[user, currentOverload, sClass, sLoc] - averageCurrentOverload;
                            double serviceAux = source[user, overload, sClass, sLoc] - averageOverload;
                            numerator += serviceAdjusted * serviceAux;
                            denTarget += serviceAdjusted * serviceAdjusted;
                            denComp += serviceAux * serviceAux;
                        }
                    }
                }
            }


            if (denTarget != 0 && denComp != 0)
            {
                result = numerator / (Math.Sqrt(denTarget) * Math.Sqrt(denComp));
            }

            return result;

        }

        /// <summary>
        /// Mean of the known values in one overload layer across all uLoc, sClass and sLoc; 0 if
        /// the layer has none.
        /// </summary>
        protected double averageOverloadAvailability(int currentOverload, double[, , , ] source, bool[, , , ] mask)
        {
            double result = 0;
            int cont = 0;
            double average = 0;

            for (int user = 0; user < RANK; user++)
            {
                for (int sClass = 0; sClass < RANK; sClass++)
                {
                    for (int sLoc = 0; sLoc < RANK; sLoc++)
                    {
                        if (mask[user, currentOverload, sClass, sLoc])
                        {
                            average += source[user, currentOverload, sClass, sLoc];
                            cont++;
                        }
                    }
                }

            }
            if (cont != 0)
                result = average / cont;

            return result;
        }

        /// <summary>
        /// Estimate along the user-location axis, drawing on other uLoc slices that have a known
        /// value at the same overload, sClass and sLoc.
        /// </summary>
        protected double calculateSimUsersLocsImpact(int currentUserLoc, int overload, int sClass, int sLoc, double[, , , ] source, bool[, , , ] mask)
        {
            if (mask[currentUserLoc, overload, sClass, sLoc])
                return source[currentUserLoc, overload, sClass, sLoc];

            double predictedResult = 0;
            double[] similarity = new double[RANK];
            double sumSim = 0;

            for (int uloc = 0; uloc < RANK; uloc++)
            {
                if (currentUserLoc != uloc)
                {
                    similarity[uloc] = calculateUserLocsSimilarity(currentUserLoc, uloc, source, mask);
                    if (similarity[uloc] <= simBarier)
                        similarity[uloc] = 2;
                }
                else
                {
                    similarity[uloc] = 2;
                }

            }

            int[] indexes = sortSimilarity(similarity, RANK);

            //we take just the highest correlations
            int steps = 0;
            double averageCurrentUloc = this.averageUserLocAvailability(currentUserLoc, source, mask);
            for (int i = 0; i < RANK; i++)
            {
                if (steps == this.topk)
                    break;

                if ((similarity[i] != 2) && mask[indexes[i], overload, sClass, sLoc])
                {
                    steps++;
                    double averageMyUloc = this.averageUserLocAvailability(indexes[i], source, mask);
                    sumSim += similarity[i];
                    double serviceAvailability = source[indexes[i], overload, sClass, sLoc];
                    predictedResult += similarity[i] * serviceAvailability * averageCurrentUloc / averageMyUloc;
                }

            }

            // No neighbour used: returns the mean of the target uLoc slice.
            if (sumSim == 0)
                return averageCurrentUloc;

            return predictedResult / sumSim;
        }

        /// <summary>
        /// Pearson correlation of two uLoc slices over the points known in both.
        /// </summary>
        protected double calculateUserLocsSimilarity(int currentUserLoc, int uloc, double[, , , ] source, bool[, , , ] mask)
        {
            double averageCurrentUloc = this.averageUserLocAvailability(currentUserLoc, source, mask);
            double averageUloc = this.averageUserLocAvailability(uloc, source, mask);

            // Starts at 0, not -1 as in the other similarity methods. Both values are at or below
            // simBarier, so either way the pair is dropped.
            double result = 0;
            double numerator = 0;
            double denTarget = 0;
            double denComp = 0;

            for (int overload = 0; overload < RANK && (this.loadIntensity || (overload < 1)); overload++)
            {
                for (int sClass = 0; sClass < RANK; sClass++)
                {
                    for (int sLoc = 0; sLoc < RANK; sLoc++)
                    {

                        if (mask[currentUserLoc, overload, sClass, sLoc] && mask[uloc, overload, sClass, sLoc])
                        {
                            double serviceAdjusted = source[currentUserLoc, overload, sClass, sLoc] - averageCurrentUloc;
                            double serviceAux = source[uloc, overload, sClass, sLoc] - averageUloc;
                            numerator += serviceAdjusted * serviceAux;
                            denTarget += serviceAdjusted * serviceAdjusted;
                            denComp += serviceAux * serviceAux;
                        }
                    }
                }
            }


            if (denTarget != 0 && denComp != 0)
            {
                result = numerator / (Math.Sqrt(denTarget) * Math.Sqrt(denComp));
            }

            return result;

        }

        /// <summary>
        /// Mean of one uLoc slice's known values over every sClass and sLoc and the overload layers
        /// that loadIntensity allows.
        /// </summary>
        protected double averageUserLocAvailability(int currentUserLoc, double[, , , ] source, bool[, , , ] mask)
        {
            double result = 0;
            int cont = 0;
            double average = 0;

            for (int overload = 0; (overload < RANK) && (this.loadIntensity || (overload < 1)); overload++)
            {
                for (int sClass = 0; sClass < RANK; sClass++)
                {
                    for (int sLoc = 0; sLoc < RANK; sLoc++)
                    {

                        if (mask[currentUserLoc, overload, sClass, sLoc])
                        {
                            average += source[currentUserLoc, overload, sClass, sLoc];
                            cont++;
                        }
                    }
                }

            }
            if (cont != 0)
                result = average / cont;

            return result;
        }

        /// <summary>
        /// Combines the four per-axis estimates into one value, capped at 1.
        /// </summary>
        public override double predictionInPoint(int u, int o, int sc, int sl)
        {
            double predictedResult = 0;
            // Any index of -1 bypasses the neighbour estimators, whose array reads would fail on a
            // -1 index.
            if (u == -1 || o == -1 || sc == -1 || sl == -1)
                return this.SomethingIsMissing(u, o, sc, sl, statisticsMyModel, maskMyModel);

            int sim = 0;
            // If the mask marks the point known, all four calls return the stored value, so the
            // result is that value capped at 1.
            double similarityLoc = this.calculateSimUsersLocsImpact(u, o, sc, sl, statisticsMyModel, maskMyModel);
            // An estimate of exactly 0 is treated as no estimate and left out of both the sum and
            // the count.
            if (similarityLoc != 0)
                sim++;
            double sOverloadLoc = this.calculateSimOverloadsImpact(u, o, sc, sl, statisticsMyModel, maskMyModel);
            if (sOverloadLoc != 0)
                sim++;
            double sClassLoc = this.calculateSimClassesImpact(u, o, sc, sl, statisticsMyModel, maskMyModel);
            if (sClassLoc != 0)
                sim++;
            double sSLocLoc = this.calculateSimServicesLocationImpact(u, o, sc, sl, statisticsMyModel, maskMyModel);
            if (sSLocLoc != 0)
                sim++;

            //prediction in each point
            if (sim != 0)
            {
                // Mean of the nonzero estimates. Example: 0.8, 0, 0.6 and 0.7 give sim = 3 and
                // (0.8 + 0.6 + 0.7) / 3 = 0.7.
                predictedResult = (similarityLoc + sOverloadLoc + sClassLoc + sSLocLoc) / sim;
                // Results above 1 are clamped to 1; no lower bound is applied.
                if (predictedResult > 1)
                    return 1;
                else return predictedResult;
            }
            else
                return 0;
        }

        /// <summary>
        /// Mean of the known values over the axes passed as -1, with the other indexes held fixed.
        /// Returns 0 when no entry in that slice is known.
        /// </summary>
        protected double SomethingIsMissing(int u, int o, int sc, int sl, double[, , , ] source, bool[, , , ] mask)
        {
            double res = 0;
            double count = 0;
            double m = 0;
            // Adds 8, 4, 2 and 1 for each index that is present, in uLoc, overload, sClass, sLoc
            // order. Example: u = 2, o = -1, sc = 4, sl = -1 gives 8 + 0 + 2 + 0 = 10, the mean
            // over every overload and sLoc at uLoc 2 and class 4.
            int code = (u == -1 ? 0 : 1) * 8 + (o == -1 ? 0 : 1) * 4 + (sc == -1 ? 0 : 1) * 2 + (sl == -1 ? 0 : 1);

            // Code 15 means nothing is missing and has no case, so it would return 0.
            // predictionInPoint calls here only with at least one -1, which keeps codes in 0..14.
            switch (code)
            {
                // All four missing: mean of every known entry in the grid.
                case 0:
                    for (int user = 0; user < RANK; user++)
                    {
                        // Overload loops in this method run all RANK layers regardless of
                        // loadIntensity.
                        for (int overload = 0; overload < RANK; overload++)
                        {
                            for (int sClass = 0; sClass < RANK; sClass++)
                            {
                                for (int sLoc = 0; sLoc < RANK; sLoc++)
                                {
                                    if (mask[user, overload, sClass, sLoc])
                                    {
                                        m += source[user, overload, sClass, sLoc];
                                        count++;
                                    }
                                }
                            }
                        }
                    }

                    res = count == 0 ? 0 : m / count;

                    break;

                // Only sLoc given: mean over every uLoc, overload and sClass at that location.
                case 1:
                    for (int user = 0; user < RANK; user++)
                    {
                        for (int overload = 0; overload < RANK; overload++)
                        {
                            for (int sClass = 0; sClass < RANK; sClass++)
                            {
                                if (mask[user, overload, sClass, sl])
                                {
                                    m += source[user, overload, sClass, sl];
                                    count++;
                                }
                            }
                        }
                    }

                    res = count == 0 ? 0 : m / count;

                    break;

                case 2:
                    for (int user = 0; user < RANK; user++)
                    {
                        for (int overload = 0; overload < RANK; overload++)
                        {
                            for (int sLoc = 0; sLoc < RANK; sLoc++)
                            {
                                if (mask[user, overload, sc, sLoc])
                                {
                                    m += source[user, overload, sc, sLoc];
                                    count++;
                                }
                            }
                        }
                    }

                    res = count == 0 ? 0 : m / count;

                    break;

                // sClass and sLoc given: mean over all users and overload layers.
                case 3:
                    for (int user = 0; user < RANK; user++)
                    {
                        for (int overload = 0; overload < RANK; overload++)
                        {
                            if (mask[user, overload, sc, sl])
                            {
                                m += source[user, overload, sc, sl];
                                count++;
                            }
                        }
                    }

                    res = count == 0 ? 0 : m / count;

                    break;

                case 4:
                    for (int user = 0; user < RANK; user++)
                    {
                        for (int sClass = 0; sClass < RANK; sClass++)
                        {
                            for (int sLoc = 0; sLoc < RANK; sLoc++)
                            {
                                if (mask[user, o, sClass, sLoc])
                                {
                                    m += source[user, o, sClass, sLoc];
                                    count++;
                                }
                            }
                        }
                    }

                    res = count == 0 ? 0 : m / count;

                    break;

                case 5:
                    for (int user = 0; user < RANK; user++)
                    {
                        for (int sClass = 0; sClass < RANK; sClass++)
                        {
                            if (mask[user, o, sClass, sl])
                            {
                                m += source[user, o, sClass, sl];
                                count++;
                            }
                        }
                    }

                    res = count == 0 ? 0 : m / count;

                    break;

                case 6:
                    for (int user = 0; user < RANK; user++)
                    {
                        for (int sLoc = 0; sLoc < RANK; sLoc++)
                        {
                            if (mask[user, o, sc, sLoc])
                            {
                                m += source[user, o, sc, sLoc];
                                count++;
                            }
                        }
                    }

                    res = count == 0 ? 0 : m / count;

                    break;

                // Only uLoc missing: mean of the users' known values at this exact overload, class
                // and location.
                case 7:
                    for (int user = 0; user < RANK; user++)
                    {
                        if (mask[user, o, sc, sl])
                        {
                            m += source[user, o, sc, sl];
                            count++;
                        }
                    }

                    res = count == 0 ? 0 : m / count;

                    break;

                // Only uLoc given: mean over that user's whole slice.
                case 8:
                    for (int overload = 0; overload < RANK; overload++)
                    {
                        for (int sClass = 0; sClass < RANK; sClass++)
                        {
                            for (int sLoc = 0; sLoc < RANK; sLoc++)
                            {
                                if (mask[u, overload, sClass, sLoc])
                                {
                                    m += source[u, overload, sClass, sLoc];
                                    count++;
                                }
                            }
                        }
                    }

                    res = count == 0 ? 0 : m / count;

                    break;

                case 9:
                    for (int overload = 0; overload < RANK; overload++)
                    {
                        for (int sClass = 0; sClass < RANK; sClass++)
                        {
                            if (mask[u, overload, sClass, sl])
                            {
                                m += source[u, overload, sClass, sl];
                                count++;
                            }
                        }
                    }

                    res = count == 0 ? 0 : m / count;

                    break;

                case 10:
                    for (int overload = 0; overload < RANK; overload++)
                    {
                        for (int sLoc = 0; sLoc < RANK; sLoc++)
                        {
                            if (mask[u, overload, sc, sLoc])
                            {
                                m += source[u, overload, sc, sLoc];
                                count++;
                            }
                        }
                    }

                    res = count == 0 ? 0 : m / count;

                    break;

                case 11:
                    for (int overload = 0; overload < RANK; overload++)
                    {
                        if (mask[u, overload, sc, sl])
                        {
                            m += source[u, overload, sc, sl];
                            count++;
                        }
                    }

                    res = count == 0 ? 0 : m / count;

                    break;

                case 12:
                    for (int sClass = 0; sClass < RANK; sClass++)
                    {
                        for (int sLoc = 0; sLoc < RANK; sLoc++)
                        {
                            if (mask[u, o, sClass, sLoc])
                            {
                                m += source[u, o, sClass, sLoc];
                                count++;
                            }
                        }
                    }

                    res = count == 0 ? 0 : m / count;

                    break;

                case 13:
                    for (int sClass = 0; sClass < RANK; sClass++)
                    {
                        if (mask[u, o, sClass, sl])
                        {
                            m += source[u, o, sClass, sl];
                            count++;
                        }
                    }

                    res = count == 0 ? 0 : m / count;

                    break;

                // Only sLoc missing: mean along the location axis at this point.
                case 14:
                    for (int sLoc = 0; sLoc < RANK; sLoc++)
                    {
                        if (mask[u, o, sc, sLoc])
                        {
                            m += source[u, o, sc, sLoc];
                            count++;
                        }
                    }

                    res = count == 0 ? 0 : m / count;

                    break;
            }

            return res;
        }

        /// <summary>
        /// Mean absolute error of full-index predictions over the test keys; 0 for an empty list.
        /// </summary>
        public override double calculateMAE(ArrayList testingSet)
        {
            int size = 0;
            double diffSum = 0;

            // foreach casts each ArrayList element to int, so the list must hold boxed ints.
            foreach (int v in testingSet)
            {
                // Splits the key into base-RANK digits, uLoc first. Example with RANK 7: 1000 =
                // 2·343 + 6·49 + 2·7 + 6 gives [2, 6, 2, 6].
                int[] r = convertToIndexes(v);
                int uLoc = r[0];
                int overload = r[1];
                int sClass = r[2];
                int sLoc = r[3];
                double pre = predictionInPoint(uLoc, overload, sClass, sLoc);

                // If the mask marks a test point known, the prediction is the stored value capped
                // at 1, so the error there is 0 unless that value exceeds 1.
                diffSum += Math.Abs(pre - statisticsMyModel[r[0], r[1], r[2], r[3]]);
                size++;
            }

            if (size == 0)
                return 0;

            return diffSum / size;
        }

        /// <summary>
        /// Root mean squared error over the same decoded test keys; 0 for an empty list.
        /// </summary>
        public override double calculateRMSE(ArrayList testingSet)
        {
            int size = 0;
            double diffSum = 0;

            foreach (int v in testingSet)
            {
                int[] r = convertToIndexes(v);
                int uLoc = r[0];
                int overload = r[1];
                int sClass = r[2];
                int sLoc = r[3];
                double pre = predictionInPoint(uLoc, overload, sClass, sLoc);

                double aux = pre - statisticsMyModel[r[0], r[1], r[2], r[3]];
                // Squaring weights large misses more. Example: errors 0.1 and 0.3 give √((0.01 +
                // 0.09) / 2) ≈ 0.224, against an MAE of 0.2.
                diffSum += Math.Pow(aux, 2);
                size++;
            }

            if (size == 0)
                return 0;

            return Math.Sqrt(diffSum / size);
        }

        ////////// evaluation for missing entries //////////
        public override double calculateMAEMissing(ArrayList testingSet, ArrayList missing, int missingCode)
        {
            int size = 0;
            double diffSum = 0;

            foreach (int v in testingSet)
            {
                int[] r = convertToIndexes(v);
                int uLoc = r[0];
                int overload = r[1];
                int sClass = r[2];
                int sLoc = r[3];
                // Each axis is replaced by -1 according to these flags, so predictionInPoint falls
                // back to SomethingIsMissing whenever any axis is hidden. The flags depend only on
                // missingCode.
                int[] indexes = getMissingIndexes(missingCode);
                // Codes up to 4 hide a flag-0 axis when the key is in missing; larger codes hide
                // it when the key is not. A flag of -1 always hides its axis. Example: code 1
                // always hides overload, sClass and sLoc, and also uLoc for keys in missing, so
                // those keys get the global mean and other keys get their uLoc mean.
                if (missingCode <= 4)
                {
                    if ((indexes[0] == -1) || ((indexes[0] == 0) && missing.Contains(v))) uLoc = -1;
                    if ((indexes[1] == -1) || ((indexes[1] == 0) && missing.Contains(v))) overload = -1;
                    if ((indexes[2] == -1) || ((indexes[2] == 0) && missing.Contains(v))) sClass = -1;
                    if ((indexes[3] == -1) || ((indexes[3] == 0) && missing.Contains(v))) sLoc = -1;
                }
                else {
                    // Example: code 5 always hides uLoc. A key in missing keeps the other three
                    // axes and gets the mean over users at that point; any other key has every
                    // axis hidden and gets the global mean.
                    if ((indexes[0] == -1) || ((indexes[0] == 0) && !missing.Contains(v))) uLoc = -1;
                    if ((indexes[1] == -1) || ((indexes[1] == 0) && !missing.Contains(v))) overload = -1;
                    if ((indexes[2] == -1) || ((indexes[2] == 0) && !missing.Contains(v))) sClass = -1;
                    if ((indexes[3] == -1) || ((indexes[3] == 0) && !missing.Contains(v))) sLoc = -1;
                }

                double pre = predictionInPoint(uLoc, overload, sClass, sLoc);

                // The expected value comes from the true indexes in r, not from the hidden ones.
                diffSum += Math.Abs(pre - this.statisticsMyModel[r[0], r[1], r[2], r[3]]);
                size++;
            }

            if (size == 0)
                return 0;

            return diffSum / size;
        }

        /// <summary>
        /// RMSE counterpart of calculateMAEMissing, hiding the same axes for the same code.
        /// </summary>
        public override double calculateRMSEMissing(ArrayList testingSet, ArrayList missing, int missingCode)
        {
            int size = 0;
            double diffSum = 0;

            foreach (int v in testingSet)
            {
                int[] r = convertToIndexes(v);
                int uLoc = r[0];
                int overload = r[1];
                int sClass = r[2];
                int sLoc = r[3];
                int[] indexes = getMissingIndexes(missingCode);
                if (missingCode <= 4)
                {
                    if ((indexes[0] == -1) || ((indexes[0] == 0) && missing.Contains(v))) uLoc = -1;
                    if ((indexes[1] == -1) || ((indexes[1] == 0) && missing.Contains(v))) overload = -1;
                    if ((indexes[2] == -1) || ((indexes[2] == 0) && missing.Contains(v))) sClass = -1;
                    if ((indexes[3] == -1) || ((indexes[3] == 0) && missing.Contains(v))) sLoc = -1;
                }
                else
                {
                    if ((indexes[0] == -1) || ((indexes[0] == 0) && !missing.Contains(v))) uLoc = -1;
                    if ((indexes[1] == -1) || ((indexes[1] == 0) && !missing.Contains(v))) overload = -1;
                    if ((indexes[2] == -1) || ((indexes[2] == 0) && !missing.Contains(v))) sClass = -1;
                    if ((indexes[3] == -1) || ((indexes[3] == 0) && !missing.Contains(v))) sLoc = -1;
                }

                double pre = predictionInPoint(uLoc, overload, sClass, sLoc);

                // Squared error against the value at the true indexes, as in calculateRMSE.
                double aux = pre - statisticsMyModel[r[0], r[1], r[2], r[3]];
                diffSum += Math.Pow(aux, 2);
                size++;
            }

            if (size == 0)
                return 0;

            return Math.Sqrt(diffSum / size);
        }

        /// <summary>
        /// Returns per-axis flags in [uLoc, overload, sClass, sLoc] order: -1 hides the axis for
        /// every key, and 0 leaves the choice to the key's membership in missing, read as the
        /// caller's branch decides.
        /// </summary>
        private int[] getMissingIndexes(int missingCode)
        {
            switch (missingCode)
            {
                //user
                case 1:
                    return new int[4] { 0, -1, -1, -1 };
                case 2:
                    // Only sLoc depends on missing; the other three axes are always hidden.
                    return new int[4] { -1, -1, -1, 0 };
                case 3:
                    // Only overload depends on missing.
                    return new int[4] { -1, 0, -1, -1 };
                case 4:
                    // Only sClass depends on missing.
                    return new int[4] { -1, -1, 0, -1 };
                case 5:
                    // Codes 5 to 8 each always hide one axis (uLoc, sLoc, overload, sClass in
                    // turn) and let the other three depend on missing.
                    return new int[4] { -1, 0, 0, 0 };
                case 6:
                    return new int[4] { 0, 0, 0, -1 };
                case 7:
                    return new int[4] { 0, -1, 0, 0 };
                case 8:
                    return new int[4] { 0, 0, -1, 0 };
                default:
                    // Every other code leaves all four axes to missing. Codes 0 and below reach
                    // the callers' first branch, which hides every axis for keys in missing; codes
                    // 9 and up reach the second, which hides every axis for keys not in missing.
                    // Keys left unhidden get the full neighbour prediction.
                    return new int[4] { 0, 0, 0, 0 };
            }
        }

        ////////// evaluation for noised entries //////////
        public override double calculateMAENoise(ArrayList testingSet, ArrayList noised, int noiseCode)
        {
            int size = 0;
            double diffSum = 0;

            foreach (int v in testingSet)
            {
                int[] r = convertToIndexes(v);
                int overload = r[1];
                int sClass = r[2];
                // Codes 0 and 2 shift the class index, and codes 1 and 2 shift the overload index;
                // any other code shifts nothing. Only keys absent from noised are shifted.
                if ((noiseCode == 0) || (noiseCode == 2))
                {
                    if (!noised.Contains(v))
                        sClass = this.InjectNoise(sClass, 1);
                }
                if ((noiseCode == 1) || (noiseCode == 2))
                {
                    if (!noised.Contains(v))
                        overload = this.InjectNoise(overload, 1);
                }

                // Predicts at the shifted indexes while keeping uLoc and sLoc. If the shifted
                // point is known, its stored value comes back.
                double pre = predictionInPoint(r[0], overload, sClass, r[3]);

                // The error is measured against the unshifted point, so the shift shows up as
                // error.
                diffSum += Math.Abs(pre - this.statisticsMyModel[r[0], r[1], r[2], r[3]]);
                size++;
            }

            if (size == 0)
                return 0;

            return diffSum / size;
        }

        /// <summary>
        /// RMSE counterpart of calculateMAENoise, shifting the same indexes for the same noiseCode.
        /// </summary>
        public override double calculateRMSENoise(ArrayList testingSet, ArrayList noised, int noiseCode)
        {
            int size = 0;
            double diffSum = 0;

            foreach (int v in testingSet)
            {
                int[] r = convertToIndexes(v);
                int overload = r[1];
                int sClass = r[2];
                if ((noiseCode == 0) || (noiseCode == 2))
                {
                    if (!noised.Contains(v))
                        sClass = this.InjectNoise(sClass, 1);
                }
                if ((noiseCode == 1) || (noiseCode == 2))
                {
                    if (!noised.Contains(v))
                        overload = this.InjectNoise(overload, 1);
                }

                double pre = predictionInPoint(r[0], overload, sClass, r[3]);

                double aux = pre - statisticsMyModel[r[0], r[1], r[2], r[3]];
                diffSum += Math.Pow(aux, 2);
                size++;
            }

            if (size == 0)
                return 0;

            return Math.Sqrt(diffSum / size);
        }

        /// <summary>
        /// Returns an index different from index that stays in 0..RANK-1 for noise 0 or 1. With
        /// noise = 1, as both callers pass, the result is exactly one step in a random direction,
        /// reflected at the ends.
        /// </summary>
        private int InjectNoise(int index, int noise)
        {
            int indexFinal = index;
            // A new Random on each call; each takes its own seed, so calls made close together
            // still draw different shifts.
            Random localRand = new Random();

            if (noise != 0)
            {
                // Next's upper bound is exclusive, so the shift lies in 1..noise; for noise = 1 it
                // is always 1.
                int shift = localRand.Next(1, noise + 1);

                // Next(0, 2) yields 0 or 1, an even choice of direction.
                if (localRand.Next(0, 2) == 1)
                {
                    indexFinal += shift;
                    // Stepping past the top reflects back: index 6 + 1 = 7 becomes 7 - 2 = 5.
                    if (indexFinal >= RANK)
                        indexFinal -= 2 * shift;
                }
                else
                {
                    indexFinal -= shift;
                    // Stepping below 0 reflects upward: index 0 - 1 = -1 becomes -1 + 2 = 1.
                    if (indexFinal < 0)
                        indexFinal += 2 * shift;
                }
            }
            else
            {
                // With noise = 0, draws uniformly in 0..RANK-1 until the result differs from
                // index, so every other index is equally likely.
                while (indexFinal == index)
                    indexFinal = localRand.Next(0, RANK);
            }

            return indexFinal;
        }
    }
}

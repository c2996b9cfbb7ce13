/*
 * Predicts availability as a weighted sum of four impact estimates inherited from LUCSPrediction,
 * with weights set per cell from measured errors. On the first predictionInPoint call it tunes.
 * Each compareImpacts method fixes one of the four coordinates, scans every combination of the
 * other three, and stores each estimator's RMSE against statisticsMyModel in rmse.
 * calculateParameters then turns those errors into inverse-error weights. The isTuned flag makes
 * this run once per instance, and the weight arrays are read only after that.
 */
using System;

namespace LUCS_Evaluation
{
    class TunedLUCSPrediction : LUCSPrediction
    {
        /// <summary>
        /// Set only by predictionInPoint; calling tuneParameters directly leaves it false, so the
        /// next prediction tunes again.
        /// </summary>
        bool isTuned = false;
        /// <summary>
        /// Weight of the uloc estimate per cell; betad, gamad and deltad hold the load, class and
        /// sloc weights, and the four add up to 1 in each cell.
        /// </summary>
        double[, , ,] alfad = new double[RANK, RANK, RANK, RANK];
        double[, , ,] betad = new double[RANK, RANK, RANK, RANK];
        double[, , ,] gamad = new double[RANK, RANK, RANK, RANK];
        double[, , ,] deltad = new double[RANK, RANK, RANK, RANK];
        //Uloc-Load-Class-Sloc
        double[, ,] rmse = new double[4,4,RANK];
        public TunedLUCSPrediction(double[, , ,] source, bool[, , ,] mask)
            : base(source, mask, true)
        { }

        public override double predictionInPoint(int u, int o, int sc, int sl)
        {
            // Tuning visits RANK^4 cells in each of four passes and calls all four estimators at
            // every cell, so the first call costs far more than later ones.
            if (!isTuned) 
            { 
                tuneParameters(); 
                isTuned = true; 
            }
            // Any -1 coordinate goes to SomethingIsMissing before the weight arrays are indexed,
            // where -1 would be out of range.
            if (u == -1 || o == -1 || sc == -1 || sl == -1)
            {
                return SomethingIsMissing(u, o, sc, sl, statisticsMyModel, maskMyModel);
            }
            double uloc = calculateSimUsersLocsImpact(u, o, sc, sl, statisticsMyModel, maskMyModel);
            double load = calculateSimOverloadsImpact(u, o, sc, sl, statisticsMyModel, maskMyModel);
            double cls = calculateSimClassesImpact(u, o, sc, sl, statisticsMyModel, maskMyModel);
            double sloc = calculateSimServicesLocationImpact(u, o, sc, sl, statisticsMyModel, maskMyModel);
            //calculate tuned availability prediction
            double a = alfad[u, o, sc, sl] * uloc + betad[u, o, sc, sl] * load + gamad[u, o, sc, sl] * cls + deltad[u, o, sc, sl] * sloc;

            //Make sure availability is <=1
            if (a > 1) { a = 1; }

            //Return availability
            return a;
        }

        /// <summary>
        /// All four passes must fill rmse before calculateParameters reads it; their own order does
        /// not matter, since each writes its own first-index slice.
        /// </summary>
        public void tuneParameters()
        {
            compareImpactsUloc();
            compareImpactsLoad();
            compareImpactsClass();
            compareImpactsSloc();

            calculateParameters();
        }

        /// <summary>
        /// Groups by the second coordinate: for each value s, the squared errors of all four
        /// estimators over the RANK^3 cells sharing that s are averaged and rooted into rmse[1, *,
        /// s]. Cells count whether or not the mask marks them observed.
        /// </summary>
        private void compareImpactsLoad()
        {
            for (int s = 0; s < RANK; s++)
            {
                double uloc = 0;
                double load = 0;
                double cls = 0;
                double sloc = 0;
                // Reaches RANK^3 per group, the number of cells averaged.
                double count = 0;
                for (int c = 0; c < RANK; c++)
                {
                    for (int u = 0; u < RANK; u++)
                    {
                        for (int x = 0; x < RANK; x++)
                        {
                            count++;
                            uloc += Math.Pow((calculateSimUsersLocsImpact(u, s, c, x, statisticsMyModel, maskMyModel) - statisticsMyModel[u, s, c, x]), 2);
                            load += Math.Pow((calculateSimOverloadsImpact(u, s, c, x, statisticsMyModel, maskMyModel) - statisticsMyModel[u, s, c, x]), 2);
                            cls += Math.Pow((calculateSimClassesImpact(u, s, c, x, statisticsMyModel, maskMyModel) - statisticsMyModel[u, s, c, x]), 2);
                            sloc += Math.Pow((calculateSimServicesLocationImpact(u, s, c, x, statisticsMyModel, maskMyModel) - statisticsMyModel[u, s, c, x]), 2);
                        }
                    }
                }
                uloc = Math.Sqrt(uloc / count);
                load = Math.Sqrt(load / count);
                cls = Math.Sqrt(cls / count);
                sloc = Math.Sqrt(sloc / count);
                rmse[1, 0, s] = uloc;
                rmse[1, 1, s] = load;
                rmse[1, 2, s] = cls;
                rmse[1, 3, s] = sloc;
            }
        }

        /// <summary>
        /// Same measurement grouped by the third coordinate, written to rmse[2, *, c].
        /// </summary>
        private void compareImpactsClass()
        {
            for (int c = 0; c < RANK; c++)
            {
                double uloc = 0;
                double load = 0;
                double cls = 0;
                double sloc = 0;
                double count = 0;
                for (int u = 0; u < RANK; u++)
                {
                    for (int s = 0; s < RANK; s++)
                    {
                        for (int x = 0; x < RANK; x++)
                        {
                            count++;
                            uloc += Math.Pow((calculateSimUsersLocsImpact(u, s, c, x, statisticsMyModel, maskMyModel) - statisticsMyModel[u, s, c, x]), 2);
                            load += Math.Pow((calculateSimOverloadsImpact(u, s, c, x, statisticsMyModel, maskMyModel) - statisticsMyModel[u, s, c, x]), 2);
                            cls += Math.Pow((calculateSimClassesImpact(u, s, c, x, statisticsMyModel, maskMyModel) - statisticsMyModel[u, s, c, x]), 2);
                            sloc += Math.Pow((calculateSimServicesLocationImpact(u, s, c, x, statisticsMyModel, maskMyModel) - statisticsMyModel[u, s, c, x]), 2);
                        }
                    }
                }
                uloc = Math.Sqrt(uloc / count);
                load = Math.Sqrt(load / count);
                cls = Math.Sqrt(cls / count);
                sloc = Math.Sqrt(sloc / count);
                rmse[2, 0, c] = uloc;
                rmse[2, 1, c] = load;
                rmse[2, 2, c] = cls;
                rmse[2, 3, c] = sloc;
            }
        }

        /// <summary>
        /// Same measurement grouped by the first coordinate, written to rmse[0, *, u].
        /// </summary>
        private void compareImpactsUloc()
        {
            for (int u = 0; u < RANK; u++)
            {
                double uloc = 0;
                double load = 0;
                double cls = 0;
                double sloc = 0;
                double count = 0;
                for (int c = 0; c < RANK; c++)
                {
                    for (int s = 0; s < RANK; s++)
                    {
                        for (int x = 0; x < RANK; x++)
                        {
                            count++;
                            uloc += Math.Pow((calculateSimUsersLocsImpact(u, s, c, x, statisticsMyModel, maskMyModel) - statisticsMyModel[u, s, c, x]), 2);
                            load += Math.Pow((calculateSimOverloadsImpact(u, s, c, x, statisticsMyModel, maskMyModel) - statisticsMyModel[u, s, c, x]), 2);
                            cls += Math.Pow((calculateSimClassesImpact(u, s, c, x, statisticsMyModel, maskMyModel) - statisticsMyModel[u, s, c, x]), 2);
                            sloc += Math.Pow((calculateSimServicesLocationImpact(u, s, c, x, statisticsMyModel, maskMyModel) - statisticsMyModel[u, s, c, x]), 2);
                        }
                    }
                }
                uloc = Math.Sqrt(uloc / count);
                load = Math.Sqrt(load / count);
                cls = Math.Sqrt(cls / count);
                sloc = Math.Sqrt(sloc / count);
                rmse[0, 0, u] = uloc;
                rmse[0, 1, u] = load;
                rmse[0, 2, u] = cls;
                rmse[0, 3, u] = sloc;
            }
        }

        /// <summary>
        /// Same measurement grouped by the fourth coordinate; the sloc estimator's errors collect
        /// in sl because the loop variable already holds the name sloc.
        /// </summary>
        private void compareImpactsSloc()
        {
            for (int sloc = 0; sloc < RANK; sloc++)
            {
                double uloc = 0;
                double load = 0;
                double cls = 0;
                double count = 0;
                double sl = 0;
                for (int c = 0; c < RANK; c++)
                {
                    for (int s = 0; s < RANK; s++)
                    {
                        for (int u = 0; u < RANK; u++)
                        {
                            count++;
                            uloc += Math.Pow((calculateSimUsersLocsImpact(u, s, c, sloc, statisticsMyModel, maskMyModel) - statisticsMyModel[u, s, c, sloc]), 2);
                            load += Math.Pow((calculateSimOverloadsImpact(u, s, c, sloc, statisticsMyModel, maskMyModel) - statisticsMyModel[u, s, c, sloc]), 2);
                            cls += Math.Pow((calculateSimClassesImpact(u, s, c, sloc, statisticsMyModel, maskMyModel) - statisticsMyModel[u, s, c, sloc]), 2);
                            sl += Math.Pow((calculateSimServicesLocationImpact(u, s, c, sloc, statisticsMyModel, maskMyModel) - statisticsMyModel[u, s, c, sloc]), 2);
                        }
                    }
                }
                uloc = Math.Sqrt(uloc / count);
                load = Math.Sqrt(load / count);
                cls = Math.Sqrt(cls / count);
                sl = Math.Sqrt(sl / count);
                rmse[3, 0, sloc] = uloc;
                rmse[3, 1, sloc] = load;
                rmse[3, 2, sloc] = cls;
                rmse[3, 3, sloc] = sl;
            }
        }

        /// <summary>
        /// mr is the root mean square of the uloc estimator's four RMSEs, reading every grouping
        /// slice at index u, so rmse[1, 0, u] is the error grouped by the second coordinate at
        /// value u. ml, mc and ms do the same at load, c and sloc, so each weight depends on one
        /// coordinate only.
        /// </summary>
        private void calculateParameters()
        {
            for (int u = 0; u < RANK; u++)
            {
                for (int load = 0; load < RANK; load++)
                {
                    for (int c = 0; c < RANK; c++)
                    {
                        for (int sloc = 0; sloc < RANK; sloc++)
                        {
                            // RMSEs 0.2, 0.2, 0.0 and 0.0 give sqrt(0.08 / 4) ≈ 0.141.
                            double mr = Math.Sqrt((Math.Pow(rmse[0, 0, u], 2) + Math.Pow(rmse[1, 0, u], 2) + Math.Pow(rmse[2, 0, u], 2) + Math.Pow(rmse[3, 0, u], 2)) / 4);
                            double ml = Math.Sqrt((Math.Pow(rmse[0, 1, load], 2) + Math.Pow(rmse[1, 1, load], 2) + Math.Pow(rmse[2, 1, load], 2) + Math.Pow(rmse[3, 1, load], 2)) / 4);
                            double mc = Math.Sqrt((Math.Pow(rmse[0, 2, c], 2) + Math.Pow(rmse[1, 2, c], 2) + Math.Pow(rmse[2, 2, c], 2) + Math.Pow(rmse[3, 2, c], 2)) / 4);
                            double ms = Math.Sqrt((Math.Pow(rmse[0, 3, sloc], 2) + Math.Pow(rmse[1, 3, sloc], 2) + Math.Pow(rmse[2, 3, sloc], 2) + Math.Pow(rmse[3, 3, sloc], 2)) / 4);
                            // Dividing each inverse by this sum makes the four weights add up to
                            // 1, giving lower-error estimators larger shares.
                            double sum = (1 / mr) + (1 / ml) + (1 / mc) + (1 / ms);
                            // Inverse-error weighting: errors 0.1, 0.2, 0.2, 0.4 have inverses 10, 5,
                            // 5, 2.5, which divided by their sum 22.5 give 0.44, 0.22, 0.22, 0.11.
                            alfad[u, load, c, sloc] = 1 / mr / sum;
                            betad[u, load, c, sloc] = 1 / ml / sum;
                            gamad[u, load, c, sloc] = 1 / mc / sum;
                            deltad[u, load, c, sloc] = 1 / ms / sum;
                        }
                    }
                }
            }
        }
    }
}

/*
 * Runs repeated accuracy experiments comparing LUCS prediction on a 7×7×7×7 array with predictors
 * working on a 7×49 per-u average of it. Each public method loads the data, builds statisticsCf,
 * picks a testing set of flat cell numbers, and per repeat draws random masks at a percentage,
 * builds new predictors over them and sums their errors or predictions. Sums are divided by repeat
 * in the last pass. setDensity and clearDensity keep the index lists and both masks in step
 * through updateMaskFields; results go to DataWriter, and status counts finished repeats.
 */
namespace LUCS_Evaluation
{
    using System;
    using System.Collections;

    internal class Evaluator
    {
        /// <summary>
        /// Flat numbers u*49 + j of the CF cells left visible.
        /// </summary>
        private ArrayList cfDensity = new ArrayList();
        /// <summary>
        /// Percentage last given to setDensity; it starts at 0, clearDensity leaves it as is, and
        /// it decides whether the next setDensity call shrinks or grows the lists.
        /// </summary>
        private int currentDensity;
        private DataLoader dl;
        /// <summary>
        /// Flat numbers u*343 + l*49 + i*7 + j of the visible cells of statisticsReal.
        /// </summary>
        private ArrayList lucsDensity = new ArrayList();
        /// <summary>
        /// Copy of testingSet that RemoveFromMissing shrinks step by step in the missing-parameter
        /// and noise runs.
        /// </summary>
        private ArrayList missingParam = new ArrayList();
        private static int RANK = 7;
        /// <summary>
        /// Number of repeats finished by the running evaluation, updated after each repeat.
        /// </summary>
        public int status;
        /// <summary>
        /// True for visible cells, or for every cell while the matching index list is empty.
        /// </summary>
        private bool[,] maskCf = new bool[RANK, RANK * RANK];
        private bool[,,,] maskLucs = new bool[RANK, RANK, RANK, RANK];
        /// <summary>
        /// statisticsCf[u, i*7 + j] is the mean of statisticsReal[u, k, i, j] over the loaded
        /// blocks k.
        /// </summary>
        private double[,] statisticsCf = new double[RANK, RANK * RANK];
        private double[,,,] statisticsReal = new double[RANK, RANK, RANK, RANK];
        /// <summary>
        /// Flat cell numbers, in the same layout as lucsDensity, that the predictors are scored on.
        /// </summary>
        private ArrayList testingSet = new ArrayList();

        public Evaluator()
        {
        }

        /// <summary>
        /// Predicts the 7×7 grid of cells (uloc, i, k, sloc) with all four predictors, each repeat
        /// on a new mask, and averages over the repeats. With repeat 0 the loop never runs and all
        /// five grids are written as zeros.
        /// </summary>
        public void evaluateAtLocations(int density, int repeat, int uloc, int sloc, string uName, string sName)
        {
            this.dl = new DataLoader();
            bool loadIntensity = true;
            // loadIntensity is fixed true here, so all seven blocks of every file are read.
            this.statisticsReal = this.dl.loadDataFromFiles(loadIntensity);
            this.createStatisticsCf(loadIntensity);
            double[,] realRatings = new double[RANK, RANK];
            double[,] lucsRatings = new double[RANK, RANK];
            double[,] cfRatings = new double[RANK, RANK];
            double[,] ip = new double[RANK, RANK];
            double[,] up = new double[RANK, RANK];
            for (int j = 0; j < repeat; j++)
            {
                // When density is not below currentDensity, setDensity then refills the emptied
                // lists at random, so each repeat gets a new mask.
                this.clearDensity();
                this.setDensity(density);
                GenericPrediction lucspre = new LUCSPrediction(this.statisticsReal, this.maskLucs, true);
                GenericPrediction hpre = new HybridPrediction(this.statisticsCf, this.maskCf, this.statisticsReal);
                GenericPrediction ipre = new iPCCPrediction(this.statisticsCf, this.maskCf, this.statisticsReal);
                GenericPrediction upre = new uPCCPrediction(this.statisticsCf, this.maskCf, this.statisticsReal);
                for (int i = 0; i < RANK; i++)
                {
                    for (int k = 0; k < RANK; k++)
                    {
                        lucsRatings[i, k] += lucspre.predictionInPoint(uloc, i, k, sloc);
                        cfRatings[i, k] += hpre.predictionInPoint(uloc, i, k, sloc);
                        ip[i, k] += ipre.predictionInPoint(uloc, i, k, sloc);
                        up[i, k] += upre.predictionInPoint(uloc, i, k, sloc);
                        // In the last repeat each cell is divided right after its final sum is
                        // added, so it holds the mean; realRatings is copied from statisticsReal
                        // in the same pass.
                        if (j == (repeat - 1))
                        {
                            lucsRatings[i, k] = lucsRatings[i, k] / repeat;
                            cfRatings[i, k] = cfRatings[i, k] / repeat;
                            ip[i, k] = ip[i, k] / repeat;
                            up[i, k] = up[i, k] / repeat;
                            realRatings[i, k] = this.statisticsReal[uloc, i, k, sloc];
                        }
                    }
                }
                // Counts finished repeats.
                this.status = j + 1;
            }
            // Grids are passed in the order real, LUCS, hybrid, iPCC, uPCC.
            new DataWriter().writeEvaluateAtLocations(repeat, density, new double[][,] { realRatings, lucsRatings, cfRatings, ip, up }, uName, sName);
        }

        /// <summary>
        /// Measures MAE and RMSE of the four predictors at densities 5, 10, ..., 50 percent,
        /// averaged over repeats. Without loadIntensity only block 0 of each file is loaded, so the
        /// testing set becomes the 343 cells whose second coordinate is 0.
        /// </summary>
        public void evaluateDensityImpact(int numberOfPoints, int repeat, bool loadIntensity)
        {
            this.dl = new DataLoader();
            this.statisticsReal = this.dl.loadDataFromFiles(loadIntensity);
            this.createStatisticsCf(loadIntensity);
            if (loadIntensity)
            {
                // Keeps any cells left from earlier calls when numberOfPoints is not below their
                // count.
                this.generateRands(numberOfPoints);
            }
            else
            {
                this.generateForLoad(0);
            }
            // Slot (j / 5) - 1 holds density j: 5 maps to 0 and 50 to 9.
            double[] lucsMaeAccumulator = new double[10];
            double[] lucsRmseAccumulator = new double[10];
            double[] hybMaeAccumulator = new double[10];
            double[] hybRmseAccumulator = new double[10];
            double[] ipMaeAccumulator = new double[10];
            double[] ipRmseAccumulator = new double[10];
            double[] upMaeAccumulator = new double[10];
            double[] upRmseAccumulator = new double[10];
            for (int i = 0; i < repeat; i++)
            {
                // j runs over 5..50. The mask only grows inside one pass, so each
                // higher density keeps the cells of the lower one. On the next repeat, dropping
                // back to 5% shrinks it at random.
                for (int j = 5; j <= 50; j += 5)
                {
                    this.setDensity(j);
                    GenericPrediction lucspre = new LUCSPrediction(this.statisticsReal, this.maskLucs, loadIntensity);
                    GenericPrediction hpre = new HybridPrediction(this.statisticsCf, this.maskCf, this.statisticsReal);
                    GenericPrediction ipre = new iPCCPrediction(this.statisticsCf, this.maskCf, this.statisticsReal);
                    GenericPrediction upre = new uPCCPrediction(this.statisticsCf, this.maskCf, this.statisticsReal);
                    lucsMaeAccumulator[(j / 5) - 1] += lucspre.calculateMAE(this.testingSet);
                    lucsRmseAccumulator[(j / 5) - 1] += lucspre.calculateRMSE(this.testingSet);
                    hybMaeAccumulator[(j / 5) - 1] += hpre.calculateMAE(this.testingSet);
                    hybRmseAccumulator[(j / 5) - 1] += hpre.calculateRMSE(this.testingSet);
                    ipMaeAccumulator[(j / 5) - 1] += ipre.calculateMAE(this.testingSet);
                    ipRmseAccumulator[(j / 5) - 1] += ipre.calculateRMSE(this.testingSet);
                    upMaeAccumulator[(j / 5) - 1] += upre.calculateMAE(this.testingSet);
                    upRmseAccumulator[(j / 5) - 1] += upre.calculateRMSE(this.testingSet);
                    // Each slot is divided in the last repeat after its final sum, so it ends as
                    // the mean over repeats.
                    if (i == (repeat - 1))
                    {
                        lucsMaeAccumulator[(j / 5) - 1] = lucsMaeAccumulator[(j / 5) - 1] / repeat;
                        lucsRmseAccumulator[(j / 5) - 1] = lucsRmseAccumulator[(j / 5) - 1] / repeat;
                        hybMaeAccumulator[(j / 5) - 1] = hybMaeAccumulator[(j / 5) - 1] / repeat;
                        hybRmseAccumulator[(j / 5) - 1] = hybRmseAccumulator[(j / 5) - 1] / repeat;
                        ipMaeAccumulator[(j / 5) - 1] = ipMaeAccumulator[(j / 5) - 1] / repeat;
                        ipRmseAccumulator[(j / 5) - 1] = ipRmseAccumulator[(j / 5) - 1] / repeat;
                        upMaeAccumulator[(j / 5) - 1] = upMaeAccumulator[(j / 5) - 1] / repeat;
                        upRmseAccumulator[(j / 5) - 1] = upRmseAccumulator[(j / 5) - 1] / repeat;
                    }
                }
                this.status = i + 1;
            }
            new DataWriter().writeEvaluateDensityImpact(this.testingSet.Count, repeat, loadIntensity, new double[][] { lucsMaeAccumulator, hybMaeAccumulator, ipMaeAccumulator, upMaeAccumulator }, new double[][] { lucsRmseAccumulator, hybRmseAccumulator, ipRmseAccumulator, upRmseAccumulator });
        }

        /// <summary>
        /// Compares LUCS with TunedLUCS on all 2401 cells at densities 5 to 50 percent, with the
        /// mask growing inside each pass as in evaluateDensityImpact.
        /// </summary>
        public void evaluateHeuristics(int repeat)
        {
            this.dl = new DataLoader();
            bool loadIntensity = true;
            this.statisticsReal = this.dl.loadDataFromFiles(loadIntensity);
            this.createStatisticsCf(loadIntensity);
            this.generateAll();
            double[] lucsMaeAccumulator = new double[10];
            double[] lucsRmseAccumulator = new double[10];
            double[] tunedMaeAccumulator = new double[10];
            double[] tunedRmseAccumulator = new double[10];
            for (int i = 0; i < repeat; i++)
            {
                for (int j = 5; j <= 50; j += 5)
                {
                    this.setDensity(j);
                    GenericPrediction lucspre = new LUCSPrediction(this.statisticsReal, this.maskLucs, loadIntensity);
                    GenericPrediction tunedpre = new TunedLUCSPrediction(this.statisticsReal, this.maskLucs);
                    lucsMaeAccumulator[(j / 5) - 1] += lucspre.calculateMAE(this.testingSet);
                    lucsRmseAccumulator[(j / 5) - 1] += lucspre.calculateRMSE(this.testingSet);
                    tunedMaeAccumulator[(j / 5) - 1] += tunedpre.calculateMAE(this.testingSet);
                    tunedRmseAccumulator[(j / 5) - 1] += tunedpre.calculateRMSE(this.testingSet);
                    if (i == (repeat - 1))
                    {
                        lucsMaeAccumulator[(j / 5) - 1] = lucsMaeAccumulator[(j / 5) - 1] / repeat;
                        lucsRmseAccumulator[(j / 5) - 1] = lucsRmseAccumulator[(j / 5) - 1] / repeat;
                        tunedMaeAccumulator[(j / 5) - 1] = tunedMaeAccumulator[(j / 5) - 1] / repeat;
                        tunedRmseAccumulator[(j / 5) - 1] = tunedRmseAccumulator[(j / 5) - 1] / repeat;
                    }
                }
                this.status = i + 1;
            }
            // MAE and RMSE arrays are each passed as LUCS first, then TunedLUCS.
            new DataWriter().writeEvaluateHeuristics(repeat, new double[][] { lucsMaeAccumulator, tunedMaeAccumulator }, new double[][] { lucsRmseAccumulator, tunedRmseAccumulator });
        }

        /// <summary>
        /// Scores the four predictors separately on each of the seven values of one coordinate:
        /// with parameter true the testing set fixes the second coordinate, otherwise the third.
        /// One mask per repeat serves all seven subsets.
        /// </summary>
        public void evaluateLoadClassImpact(int density, int repeat, bool parameter)
        {
            this.dl = new DataLoader();
            bool loadIntensity = true;
            this.statisticsReal = this.dl.loadDataFromFiles(loadIntensity);
            this.createStatisticsCf(loadIntensity);
            double[] lucsMaeAccumulator = new double[7];
            double[] lucsRmseAccumulator = new double[7];
            double[] hybMaeAccumulator = new double[7];
            double[] hybRmseAccumulator = new double[7];
            double[] ipMaeAccumulator = new double[7];
            double[] ipRmseAccumulator = new double[7];
            double[] upMaeAccumulator = new double[7];
            double[] upRmseAccumulator = new double[7];
            for (int i = 0; i < repeat; i++)
            {
                this.clearDensity();
                this.setDensity(density);
                GenericPrediction lucspre = new LUCSPrediction(this.statisticsReal, this.maskLucs, loadIntensity);
                GenericPrediction hpre = new HybridPrediction(this.statisticsCf, this.maskCf, this.statisticsReal);
                GenericPrediction ipre = new iPCCPrediction(this.statisticsCf, this.maskCf, this.statisticsReal);
                GenericPrediction upre = new uPCCPrediction(this.statisticsCf, this.maskCf, this.statisticsReal);
                // Predictors get the testing set as an argument when scored, so rebuilding it
                // after they are built changes what they are scored on.
                for (int j = 0; j < RANK; j++)
                {
                    if (parameter)
                    {
                        this.generateForLoad(j);
                    }
                    else
                    {
                        this.generateForClass(j);
                    }
                    lucsMaeAccumulator[j] += lucspre.calculateMAE(this.testingSet);
                    lucsRmseAccumulator[j] += lucspre.calculateRMSE(this.testingSet);
                    hybMaeAccumulator[j] += hpre.calculateMAE(this.testingSet);
                    hybRmseAccumulator[j] += hpre.calculateRMSE(this.testingSet);
                    ipMaeAccumulator[j] += ipre.calculateMAE(this.testingSet);
                    ipRmseAccumulator[j] += ipre.calculateRMSE(this.testingSet);
                    upMaeAccumulator[j] += upre.calculateMAE(this.testingSet);
                    upRmseAccumulator[j] += upre.calculateRMSE(this.testingSet);
                    if (i == (repeat - 1))
                    {
                        lucsMaeAccumulator[j] = lucsMaeAccumulator[j] / repeat;
                        lucsRmseAccumulator[j] = lucsRmseAccumulator[j] / repeat;
                        hybMaeAccumulator[j] = hybMaeAccumulator[j] / repeat;
                        hybRmseAccumulator[j] = hybRmseAccumulator[j] / repeat;
                        ipMaeAccumulator[j] = ipMaeAccumulator[j] / repeat;
                        ipRmseAccumulator[j] = ipRmseAccumulator[j] / repeat;
                        upMaeAccumulator[j] = upMaeAccumulator[j] / repeat;
                        upRmseAccumulator[j] = upRmseAccumulator[j] / repeat;
                    }
                }
                this.status = i + 1;
            }
            new DataWriter().writeEvaluateLoadClassImpact(density, repeat, new double[][] { lucsMaeAccumulator, hybMaeAccumulator, ipMaeAccumulator, upMaeAccumulator }, new double[][] { lucsRmseAccumulator, hybRmseAccumulator, ipRmseAccumulator, upRmseAccumulator }, parameter);
        }

        /// <summary>
        /// Tracks LUCS RMSE from calculateRMSEMissing for codes 0 to 8 while missingParam loses a
        /// tenth of the testing set per step, next to hybrid and LUCS RMSE that do not use
        /// missingParam. Step 0 uses the full copy.
        /// </summary>
        public void evaluateMissingParameters(int density, int repeat)
        {
            this.dl = new DataLoader();
            bool loadIntensity = true;
            this.statisticsReal = this.dl.loadDataFromFiles(loadIntensity);
            this.createStatisticsCf(loadIntensity);
            this.generateAll();
            double[] hybridRmseAccumulator = new double[11];
            double[] lucsRmseAccumulator = new double[11];
            double[] code1RmseAccumulator = new double[11];
            double[] code2RmseAccumulator = new double[11];
            double[] code3RmseAccumulator = new double[11];
            double[] code4RmseAccumulator = new double[11];
            double[] code5RmseAccumulator = new double[11];
            double[] code6RmseAccumulator = new double[11];
            double[] code7RmseAccumulator = new double[11];
            double[] code0RmseAccumulator = new double[11];
            double[] code8RmseAccumulator = new double[11];
            for (int j = 0; j < repeat; j++)
            {
                // missingParam is reset to all testing cells each repeat, so removals do not carry
                // across repeats.
                this.missingParam.Clear();
                this.missingParam.AddRange(this.testingSet);
                this.clearDensity();
                this.setDensity(density);
                GenericPrediction lucspre = new LUCSPrediction(this.statisticsReal, this.maskLucs, loadIntensity);
                GenericPrediction hpre = new HybridPrediction(this.statisticsCf, this.maskCf, this.statisticsReal);
                // These two values do not depend on the step, so the same number is added to all
                // eleven slots.
                double crms = hpre.calculateRMSE(this.testingSet);
                double lrms = lucspre.calculateRMSE(this.testingSet);
                for (int i = 0; i <= 10; i++)
                {
                    if (i != 0)
                    {
                        // With 2401 cells this is 24010 / 100 = 240 per step, so after step 10
                        // only 1 cell is left in missingParam.
                        int tenPercent = (this.testingSet.Count * 10) / 100;
                        this.RemoveFromMissing(tenPercent);
                    }
                    hybridRmseAccumulator[i] += crms;
                    lucsRmseAccumulator[i] += lrms;
                    code1RmseAccumulator[i] += lucspre.calculateRMSEMissing(this.testingSet, this.missingParam, 1);
                    code2RmseAccumulator[i] += lucspre.calculateRMSEMissing(this.testingSet, this.missingParam, 2);
                    code3RmseAccumulator[i] += lucspre.calculateRMSEMissing(this.testingSet, this.missingParam, 3);
                    code4RmseAccumulator[i] += lucspre.calculateRMSEMissing(this.testingSet, this.missingParam, 4);
                    code0RmseAccumulator[i] += lucspre.calculateRMSEMissing(this.testingSet, this.missingParam, 0);
                    code5RmseAccumulator[i] += lucspre.calculateRMSEMissing(this.testingSet, this.missingParam, 5);
                    code6RmseAccumulator[i] += lucspre.calculateRMSEMissing(this.testingSet, this.missingParam, 6);
                    code7RmseAccumulator[i] += lucspre.calculateRMSEMissing(this.testingSet, this.missingParam, 7);
                    code8RmseAccumulator[i] += lucspre.calculateRMSEMissing(this.testingSet, this.missingParam, 8);
                    // Each slot is divided in the last repeat after its final sum is added, so all
                    // eleven slots end as means.
                    if (j == (repeat - 1))
                    {
                        code1RmseAccumulator[i] = code1RmseAccumulator[i] / repeat;
                        code2RmseAccumulator[i] = code2RmseAccumulator[i] / repeat;
                        code3RmseAccumulator[i] = code3RmseAccumulator[i] / repeat;
                        code4RmseAccumulator[i] = code4RmseAccumulator[i] / repeat;
                        code0RmseAccumulator[i] = code0RmseAccumulator[i] / repeat;
                        code5RmseAccumulator[i] = code5RmseAccumulator[i] / repeat;
                        code6RmseAccumulator[i] = code6RmseAccumulator[i] / repeat;
                        code7RmseAccumulator[i] = code7RmseAccumulator[i] / repeat;
                        code8RmseAccumulator[i] = code8RmseAccumulator[i] / repeat;
                        hybridRmseAccumulator[i] = hybridRmseAccumulator[i] / repeat;
                        lucsRmseAccumulator[i] = lucsRmseAccumulator[i] / repeat;
                    }
                }
                this.status = j + 1;
            }
            // Columns are written as codes 0 to 8, then hybrid, then LUCS.
            new DataWriter().writeEvaluateMissingParams(density, repeat, new double[][] { code0RmseAccumulator, code1RmseAccumulator, code2RmseAccumulator, code3RmseAccumulator, code4RmseAccumulator, code5RmseAccumulator, code6RmseAccumulator, code7RmseAccumulator, code8RmseAccumulator, hybridRmseAccumulator, lucsRmseAccumulator });
        }

        /// <summary>
        /// Same removal schedule as evaluateMissingParameters, but scores LUCS with
        /// calculateRMSENoise for codes 0, 1 and 2 at each step.
        /// </summary>
        public void evaluateNoiseInjection(int density, int repeat)
        {
            this.dl = new DataLoader();
            bool loadIntensity = true;
            this.statisticsReal = this.dl.loadDataFromFiles(loadIntensity);
            this.createStatisticsCf(loadIntensity);
            this.generateAll();
            double[] hybridRmseAccumulator = new double[11];
            double[] lucsRmseAccumulator = new double[11];
            double[] code1RmseAccumulator = new double[11];
            double[] code0RmseAccumulator = new double[11];
            double[] code2RmseAccumulator = new double[11];
            for (int j = 0; j < repeat; j++)
            {
                this.missingParam.Clear();
                this.missingParam.AddRange(this.testingSet);
                this.clearDensity();
                this.setDensity(density);
                GenericPrediction lucspre = new LUCSPrediction(this.statisticsReal, this.maskLucs, loadIntensity);
                GenericPrediction hpre = new HybridPrediction(this.statisticsCf, this.maskCf, this.statisticsReal);
                double crms = hpre.calculateRMSE(this.testingSet);
                double lrms = lucspre.calculateRMSE(this.testingSet);
                for (int i = 0; i <= 10; i++)
                {
                    // Step 0 scores with missingParam still equal to the full testing set; each
                    // later step removes 240 more of the 2401 cells.
                    if (i != 0)
                    {
                        int tenPercent = (this.testingSet.Count * 10) / 100;
                        this.RemoveFromMissing(tenPercent);
                    }
                    hybridRmseAccumulator[i] += crms;
                    lucsRmseAccumulator[i] += lrms;
                    code1RmseAccumulator[i] += lucspre.calculateRMSENoise(this.testingSet, this.missingParam, 1);
                    code0RmseAccumulator[i] += lucspre.calculateRMSENoise(this.testingSet, this.missingParam, 0);
                    code2RmseAccumulator[i] += lucspre.calculateRMSENoise(this.testingSet, this.missingParam, 2);
                    if (j == (repeat - 1))
                    {
                        code1RmseAccumulator[i] = code1RmseAccumulator[i] / repeat;
                        code0RmseAccumulator[i] = code0RmseAccumulator[i] / repeat;
                        code2RmseAccumulator[i] = code2RmseAccumulator[i] / repeat;
                        hybridRmseAccumulator[i] = hybridRmseAccumulator[i] / repeat;
                        lucsRmseAccumulator[i] = lucsRmseAccumulator[i] / repeat;
                    }
                }
                this.status = j + 1;
            }
            // Written in the order LUCS, hybrid, then codes 0, 1, 2.
            new DataWriter().writeEvaluateNoiseInjected(density, repeat, new double[][] { lucsRmseAccumulator, hybridRmseAccumulator, code0RmseAccumulator, code1RmseAccumulator, code2RmseAccumulator });
        }

        /// <summary>
        /// Scores the four predictors on all 2401 cells at one density with a new mask each repeat,
        /// then divides the sums after the loop. Slots 0 to 3 are LUCS, hybrid, iPCC and uPCC.
        /// </summary>
        public void evaluateOverAll(int density, int repeat)
        {
            this.dl = new DataLoader();
            bool loadIntensity = true;
            this.statisticsReal = this.dl.loadDataFromFiles(loadIntensity);
            this.createStatisticsCf(loadIntensity);
            this.generateAll();
            double[] maeOverAll = new double[4];
            double[] rmseOverAll = new double[4];
            for (int j = 0; j < repeat; j++)
            {
                this.clearDensity();
                this.setDensity(density);
                GenericPrediction lucspre = new LUCSPrediction(this.statisticsReal, this.maskLucs, true);
                GenericPrediction hpre = new HybridPrediction(this.statisticsCf, this.maskCf, this.statisticsReal);
                GenericPrediction ipre = new iPCCPrediction(this.statisticsCf, this.maskCf, this.statisticsReal);
                GenericPrediction upre = new uPCCPrediction(this.statisticsCf, this.maskCf, this.statisticsReal);
                maeOverAll[0] += lucspre.calculateMAE(this.testingSet);
                rmseOverAll[0] += lucspre.calculateRMSE(this.testingSet);
                maeOverAll[1] += hpre.calculateMAE(this.testingSet);
                rmseOverAll[1] += hpre.calculateRMSE(this.testingSet);
                maeOverAll[2] += ipre.calculateMAE(this.testingSet);
                rmseOverAll[2] += ipre.calculateRMSE(this.testingSet);
                maeOverAll[3] += upre.calculateMAE(this.testingSet);
                rmseOverAll[3] += upre.calculateRMSE(this.testingSet);
                this.status = j + 1;
            }
            for (int i = 0; i < 4; i++)
            {
                maeOverAll[i] = maeOverAll[i] / repeat;
                rmseOverAll[i] = rmseOverAll[i] / repeat;
            }
            new DataWriter().writeEvaluationOverAll(density, repeat, maeOverAll, rmseOverAll);
        }

        /// <summary>
        /// Empties both index lists and rebuilds the masks, which then mark every cell visible
        /// because the lists are empty.
        /// </summary>
        private void clearDensity()
        {
            this.lucsDensity.Clear();
            this.cfDensity.Clear();
            this.updateMaskFields();
        }

        /// <summary>
        /// Must run after statisticsReal is loaded, since each cell is averaged from it.
        /// </summary>
        private void createStatisticsCf(bool loadIntensity)
        {
            for (int i = 0; i < RANK; i++)
            {
                for (int j = 0; j < (RANK * RANK); j++)
                {
                    this.statisticsCf[i, j] = this.getForHybrid(i, j, loadIntensity);
                }
            }
        }

        /// <summary>
        /// Adds every flat number from 0 to 2400 once; the loops visit them out of layout order but
        /// the set is complete.
        /// </summary>
        private void generateAll()
        {
            this.testingSet.Clear();
            for (int u = 0; u < RANK; u++)
            {
                for (int i = 0; i < RANK; i++)
                {
                    for (int j = 0; j < RANK; j++)
                    {
                        for (int k = 0; k < RANK; k++)
                        {
                            this.testingSet.Add((u * RANK * RANK * RANK) + (k * RANK * RANK) + (i * RANK) + j);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the 343 numbers u*343 + i*49 + sc*7 + j, that is every cell whose third
        /// coordinate is sc.
        /// </summary>
        private void generateForClass(int sc)
        {
            this.testingSet.Clear();
            for (int u = 0; u < RANK; u++)
            {
                for (int i = 0; i < RANK; i++)
                {
                    for (int j = 0; j < RANK; j++)
                    {
                        this.testingSet.Add((u * RANK * RANK * RANK) + (i * RANK * RANK) + (sc * RANK) + j);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the 343 cells whose second coordinate is l, e.g. l = 1 gives u*343 + 49 + i*7 +
        /// j.
        /// </summary>
        private void generateForLoad(int l)
        {
            this.testingSet.Clear();
            for (int u = 0; u < RANK; u++)
            {
                for (int i = 0; i < RANK; i++)
                {
                    for (int j = 0; j < RANK; j++)
                    {
                        this.testingSet.Add((u * RANK * RANK * RANK) + (l * RANK * RANK) + (i * RANK) + j);
                    }
                }
            }
        }

        /// <summary>
        /// A smaller n starts from an empty set; otherwise the set is topped up with distinct
        /// random cells in 0..2400 until it holds n. n must be at most 2401, the number of distinct
        /// cells.
        /// </summary>
        private void generateRands(int n)
        {
            if (n < this.testingSet.Count)
            {
                this.testingSet.Clear();
            }
            Random r = new Random();
            while (this.testingSet.Count < n)
            {
                int s = r.Next(0, (int) Math.Pow(RANK, 4));
                if (!this.testingSet.Contains(s))
                {
                    this.testingSet.Add(s);
                }
            }
        }

        /// <summary>
        /// Splits s into i = s / 7 and j = s - 7i, e.g. s = 23 gives i = 3, j = 2, and averages
        /// statisticsReal[u, k, i, j] over the loaded blocks; without loadIntensity only k = 0
        /// counts, so the result is that single value.
        /// </summary>
        private double getForHybrid(int u, int s, bool loadIntensity)
        {
            double sum = 0.0;
            int count = 0;
            int i = s / RANK;
            int j = s - (i * RANK);
            for (int k = 0; (k < RANK) && (loadIntensity || (k < 1)); k++)
            {
                sum += this.statisticsReal[u, k, i, j];
                count++;
            }
            if (count != 0)
            {
                return sum / count;
            }
            return -1.0;
        }

        /// <summary>
        /// Removes tenPercent distinct cells from missingParam by drawing from testingSet and
        /// redrawing when a cell is already gone. ArrayList.Contains and Remove compare the boxed
        /// ints by value. The loop only ends if missingParam still holds at least tenPercent of the
        /// testing cells.
        /// </summary>
        private void RemoveFromMissing(int tenPercent)
        {
            int counter = tenPercent;
            Random r = new Random();
            while (counter != 0)
            {
                int index = r.Next(this.testingSet.Count);
                int loc = (int) this.testingSet[index];
                if (this.missingParam.Contains(loc))
                {
                    this.missingParam.Remove(loc);
                    counter--;
                }
            }
        }

        /// <summary>
        /// Turns percentage d into target counts, e.g. d = 5 gives 1715 / 100 = 17 CF cells and
        /// 12005 / 100 = 120 LUCS cells, d = 50 gives 171 and 1200. Below currentDensity random
        /// members are removed until both lists reach their targets; otherwise random new cells are
        /// added, so a higher density keeps the cells already chosen.
        /// </summary>
        private void setDensity(int d)
        {
            int cDensity = (d * RANK * RANK * RANK) / 100;
            int hDensity = (d * RANK * RANK * RANK * RANK) / 100;
            Random r = new Random();
            if (d < this.currentDensity)
            {
                while ((this.lucsDensity.Count > hDensity) || (this.cfDensity.Count > cDensity))
                {
                    // Drawn numbers that are not in a list are simply retried until both counts
                    // reach their targets.
                    int index = r.Next(0, (int) Math.Pow(RANK, 4));
                    if (this.lucsDensity.Contains(index) && (this.lucsDensity.Count > hDensity))
                    {
                        this.lucsDensity.Remove(index);
                    }
                    if (this.cfDensity.Contains(index) && (this.cfDensity.Count > cDensity))
                    {
                        this.cfDensity.Remove(index);
                    }
                }
            }
            else
            {
                while ((this.lucsDensity.Count < hDensity) || (this.cfDensity.Count < cDensity))
                {
                    // One draw in 0..2400 serves both lists; cfDensity takes it only when it is
                    // below 7^3 - 1, so most draws are refused there and the loop runs until both
                    // counts are met.
                    int index = r.Next(0, (int) Math.Pow(RANK, 4));
                    if (!this.lucsDensity.Contains(index) && (this.lucsDensity.Count < hDensity))
                    {
                        this.lucsDensity.Add(index);
                    }
                    if (!this.cfDensity.Contains(index) && (index < (int) Math.Pow(RANK, 3) - 1) && (this.cfDensity.Count < cDensity))
                    {
                        this.cfDensity.Add(index);
                    }
                }
            }
            this.currentDensity = d;
            // Masks are rebuilt after every change so they match the lists.
            this.updateMaskFields();
        }

        /// <summary>
        /// Rebuilds both masks from the lists using the same flat layouts as the lists, with a
        /// linear Contains search per cell.
        /// </summary>
        private void updateMaskFields()
        {
            for (int u = 0; u < RANK; u++)
            {
                for (int j = 0; j < (RANK * RANK); j++)
                {
                    // The CF cell (u, j) is looked up as flat number u*49 + j.
                    this.maskCf[u, j] = this.cfDensity.Contains((u * RANK * RANK) + j) || (this.cfDensity.Count == 0);
                }
            }
            // maskLucs uses the layout u*343 + l*49 + i*7 + j, matching lucsDensity and the
            // testing set.
            for (int u = 0; u < RANK; u++)
            {
                for (int l = 0; l < RANK; l++)
                {
                    for (int i = 0; i < RANK; i++)
                    {
                        for (int j = 0; j < RANK; j++)
                        {
                            this.maskLucs[u, l, i, j] = this.lucsDensity.Contains((u * RANK * RANK * RANK) + (l * RANK * RANK) + (i * RANK) + j) || (this.lucsDensity.Count == 0);
                        }
                    }
                }
            }
        }
    }
}

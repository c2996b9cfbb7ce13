/*
 * Unit tests for the rules the experiments depend on, reaching protected members through a nested
 * subclass of GenericPrediction and private Evaluator members through reflection. Each test builds
 * its own data. The loader test writes synthetic input files into a temporary directory, and the
 * predictor tests fill arrays from Random(7) or from formulas of the flat index, so every run sees
 * the same values. Prediction checks compare to 12 decimal places, so they tolerate rounding
 * differences between the test's sums and the code's own.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace LUCS_Evaluation.Tests
{
    /// <summary>
    /// The rules the experiments rest on: flat numbers, the similarity order, the input layout, the
    /// masks and the predictors' own choices.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Each of the four axes has 7 positions, giving 7^4 = 2401 cells and 7^3 = 343 cells in
        /// the CF table.
        /// </summary>
        private const int RANK = 7;
        /// <summary>
        /// Splits the flat numbers 0..2400 into cells, through the program's own convertToIndexes.
        /// </summary>
        private static readonly ExposedPrediction grid = new ExposedPrediction();

        /// <summary>
        /// Deriving from GenericPrediction is what makes its protected convertToIndexes and
        /// sortSimilarity callable from these tests.
        /// </summary>
        private class ExposedPrediction : GenericPrediction
        {
            public int[] Convert(int random) { return convertToIndexes(random); }
            public int[] Sort(double[] similarity, int dim) { return sortSimilarity(similarity, dim); }
        }

        [Fact]
        public void ConvertToIndexesSplitsAFlatNumberMostSignificantFirst()
        {
            // 1000 = 2 * 343 + 6 * 49 + 2 * 7 + 6, that is 686 + 294 + 14 + 6.
            Assert.Equal(new int[] { 2, 6, 2, 6 }, grid.Convert(1000));
            for (int n = 0; n < 2401; n++)
            {
                int[] r = grid.Convert(n);
                Assert.All(r, index => Assert.InRange(index, 0, RANK - 1));
                // Every flat number must rebuild from its four indexes, which shows the split is
                // exact and covers the whole range.
                Assert.Equal(n, r[0] * 343 + r[1] * 49 + r[2] * 7 + r[3]);
            }
        }

        [Fact]
        public void SortSimilaritySortsLargestFirstAndKeepsEachValuesPosition()
        {
            double[] similarity = new double[] { 0.2, 0.9, -1, 0.5 };
            int[] indexes = grid.Sort(similarity, 4);
            // sortSimilarity reorders the passed array in place, largest first.
            Assert.Equal(new double[] { 0.9, 0.5, 0.2, -1 }, similarity);
            // The returned array gives each sorted value's original position: 0.9 came from 1, 0.5
            // from 3, 0.2 from 0 and -1 from 2.
            Assert.Equal(new int[] { 1, 3, 0, 2 }, indexes);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DataLoaderReadsOneBlockPerLoadAndSkipsTheSeparatorLines(bool loadIntensity)
        {
            string[] files = new string[] { "AsiaSingapore", "AsiaTokyo", "EuIreland", "SaBrasil", "UsEastVirginia", "UsWestCalifornia", "UsWestOregon" };
            string previousDirectory = Environment.CurrentDirectory;
            string workDirectory = Path.Combine(Path.GetTempPath(), "lucs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(workDirectory, "input"));
            // Cell [u, k, i, j] holds 0.ukij, so a value tells where it was read from.
            for (int u = 0; u < RANK; u++)
            {
                string text = "";
                for (int k = 0; k < RANK; k++)
                {
                    for (int i = 0; i < RANK; i++)
                    {
                        // Values on a line are tab-separated. The blank line added after each
                        // block of 7 lines is the separator the loader has to skip.
                        text += String.Join("\t", Enumerable.Range(0, RANK).Select(j => "0." + u + k + i + j)) + "\n";
                    }
                    text += "\n";
                }
                File.WriteAllText(Path.Combine(workDirectory, "input", files[u] + ".txt"), text);
            }
            double[,,,] data;
            try
            {
                // The working directory is switched because the loader reads input/ relative to
                // it. The finally block restores and deletes the directory even if loading throws.
                Environment.CurrentDirectory = workDirectory;
                data = new DataLoader().loadDataFromFiles(loadIntensity);
            }
            finally
            {
                Environment.CurrentDirectory = previousDirectory;
                Directory.Delete(workDirectory, true);
            }

            for (int n = 0; n < 2401; n++)
            {
                int[] c = grid.Convert(n);
                // With loadIntensity false, only block 0 of each file is expected to be filled and
                // all other load levels read as 0. For example, cell {3, 0, 2, 5} holds 0.3025.
                double expected = (loadIntensity || c[1] == 0) ? double.Parse("0." + String.Concat(c), CultureInfo.InvariantCulture) : 0;
                Assert.Equal(expected, data[c[0], c[1], c[2], c[3]]);
            }
        }

        [Fact]
        public void SetDensityMarksThatShareOfTheCfTableAndOfTheGrid()
        {
            Evaluator evaluator = new Evaluator();
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(Evaluator).GetMethod("setDensity", flags).Invoke(evaluator, new object[] { 10 });
            bool[,] maskCf = (bool[,]) typeof(Evaluator).GetField("maskCf", flags).GetValue(evaluator);
            bool[,,,] maskLucs = (bool[,,,]) typeof(Evaluator).GetField("maskLucs", flags).GetValue(evaluator);
            // Integer division gives 10 * 343 / 100 = 34 known CF cells and 10 * 2401 / 100 = 240
            // known grid cells.
            Assert.Equal(10 * 343 / 100, maskCf.Cast<bool>().Count(known => known));
            Assert.Equal(10 * 2401 / 100, maskLucs.Cast<bool>().Count(known => known));
        }

        [Fact]
        public void LucsReturnsAnObservedCellAndAveragesTheKnownAxesWhenOneIsMissing()
        {
            Random random = new Random(7);
            double[,,,] source = new double[RANK, RANK, RANK, RANK];
            bool[,,,] mask = new bool[RANK, RANK, RANK, RANK];
            for (int n = 0; n < 2401; n++)
            {
                int[] c = grid.Convert(n);
                // Values lie in [0.5, 1), so no observed cell is zero, and about half of the cells
                // are marked observed.
                source[c[0], c[1], c[2], c[3]] = 0.5 + random.NextDouble() / 2;
                mask[c[0], c[1], c[2], c[3]] = random.Next(2) == 0;
            }
            LUCSPrediction lucs = new LUCSPrediction(source, mask, true);

            for (int n = 0; n < 2401; n++)
            {
                int[] c = grid.Convert(n);
                if (mask[c[0], c[1], c[2], c[3]])
                {
                    // An observed cell must come back unchanged.
                    Assert.Equal(source[c[0], c[1], c[2], c[3]], lucs.predictionInPoint(c[0], c[1], c[2], c[3]), 12);
                }
            }
            // Every choice of known axes (bits 8 u, 4 o, 2 sc, 1 sl) of the point (2, 3, 4, 5).
            int[] point = new int[] { 2, 3, 4, 5 };
            for (int code = 0; code < 15; code++)
            {
                // 8 >> axis gives bits 8, 4, 2 and 1 for axes 0 to 3, and an axis whose bit is
                // clear is passed as -1. For example, code 10 gives {2, -1, 4, -1}. Code 15, with
                // all axes known, is left out.
                int[] known = Enumerable.Range(0, 4).Select(axis => (code & (8 >> axis)) != 0 ? point[axis] : -1).ToArray();
                double sum = 0;
                int count = 0;
                for (int n = 0; n < 2401; n++)
                {
                    int[] cell = grid.Convert(n);
                    // The expected value is the mean of every observed cell that agrees with the
                    // point on each known axis.
                    if (mask[cell[0], cell[1], cell[2], cell[3]] && Enumerable.Range(0, 4).All(axis => known[axis] == -1 || known[axis] == cell[axis]))
                    {
                        sum += source[cell[0], cell[1], cell[2], cell[3]];
                        count++;
                    }
                }
                Assert.Equal(sum / count, lucs.predictionInPoint(known[0], known[1], known[2], known[3]), 12);
            }
        }

        [Fact]
        public void LucsRmseAndMaeHideTheSameAxesForEveryMissingCode()
        {
            double[,,,] source = new double[RANK, RANK, RANK, RANK];
            bool[,,,] mask = new bool[RANK, RANK, RANK, RANK];
            for (int n = 0; n < 2401; n++)
            {
                int[] c = grid.Convert(n);
                // Values rise with n from 0.5 to just under 1, and every third flat number is
                // observed.
                source[c[0], c[1], c[2], c[3]] = 0.5 + n / 4802.0;
                mask[c[0], c[1], c[2], c[3]] = n % 3 == 0;
            }
            LUCSPrediction lucs = new LUCSPrediction(source, mask, true);

            // For one cell the RMSE is the absolute error, the MAE of that cell.
            for (int n = 1; n < 2401; n += 97)
            {
                ArrayList cell = new ArrayList { n };
                // Each code is run twice, once with the cell in the second list and once with that
                // list empty.
                foreach (ArrayList listed in new ArrayList[] { cell, new ArrayList() })
                {
                    for (int code = 0; code <= 8; code++)
                    {
                        // For a single cell the RMSE is the square root of the squared error,
                        // which equals the absolute error, so it must match the MAE for every
                        // code.
                        Assert.Equal(lucs.calculateMAEMissing(cell, listed, code), lucs.calculateRMSEMissing(cell, listed, code), 12);
                    }
                }
            }
        }

        [Fact]
        public void HybridUsesTheOtherEstimateAloneWhenOneIsZero()
        {
            Random random = new Random(7);
            double[,] source = new double[RANK, RANK * RANK];
            bool[,] mask = new bool[RANK, RANK * RANK];
            for (int u = 0; u < RANK; u++)
            {
                for (int s = 0; s < RANK * RANK; s++)
                {
                    // Column index is class * 7 + location, so column 10 is class 1, location 3
                    // and column 11 is class 1, location 4.
                    source[u, s] = 0.5 + random.NextDouble() / 2;
                    // User 2 observes nothing and column 10 (class 1, location 3) is observed by
                    // nobody.
                    mask[u, s] = u != 2 && s != 10;
                }
            }
            // An all-zero array is passed as the third argument, and the assertions below don't
            // depend on it.
            double[,,,] real = new double[RANK, RANK, RANK, RANK];
            HybridPrediction hybrid = new HybridPrediction(source, mask, real);

            // User 2 has no user-based estimate: the item-based one, column 11's mean, stands alone.
            double columnMean = Enumerable.Range(0, RANK).Where(u => u != 2).Average(u => source[u, 11]);
            // The expected value is the mean of column 11 over the six users other than user 2.
            Assert.Equal(columnMean, hybrid.predictionInPoint(2, 0, 1, 4), 12);
            // Column 10 has no item-based estimate: the user-based one, user 4's mean, stands alone.
            double userMean = Enumerable.Range(0, RANK * RANK).Where(s => s != 10).Average(s => source[4, s]);
            // The expected value is the mean of user 4 over the 48 columns other than column 10.
            Assert.Equal(userMean, hybrid.predictionInPoint(4, 0, 1, 3), 12);
        }
    }
}

/*
 * End-to-end tests that call Program.Main with the arguments a user would type, then read the
 * result files in output/ and check their shape and a few numeric properties. Each test instance
 * creates its own temporary directory, copies the input files from the test build output into it
 * and makes it the working directory. Dispose switches back to the previous directory and deletes
 * the temporary one. Numbers and Series parse the result lines, and AssertSeries checks the series
 * names in order, their lengths and that every value is finite and non-negative.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The program reads and writes relative to the working directory, which is one for the process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LUCS_Evaluation.Tests
{
    /// <summary>
    /// Runs each experiment through Program.Main, as a user starts it, in a temporary working
    /// directory holding a copy of the shipped input/ and an empty output/.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// Captured when the field is initialised, before the constructor changes the working
        /// directory, so Dispose can restore it.
        /// </summary>
        private readonly string previousDirectory = Environment.CurrentDirectory;
        /// <summary>
        /// The GUID in N format is 32 hex digits, so each test instance gets its own directory
        /// name.
        /// </summary>
        private readonly string workDirectory = Path.Combine(Path.GetTempPath(), "lucs-" + Guid.NewGuid().ToString("N"));

        public JobTests()
        {
            Directory.CreateDirectory(Path.Combine(workDirectory, "output"));
            Directory.CreateDirectory(Path.Combine(workDirectory, "input"));
            // AppContext.BaseDirectory is the test build output, so the input files must be copied
            // there by the build for this loop to find any.
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "input")))
            {
                File.Copy(file, Path.Combine(workDirectory, "input", Path.GetFileName(file)));
            }
            // Switched last, once input/ and output/ exist, because Main reads and writes relative
            // to this directory.
            Environment.CurrentDirectory = workDirectory;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previousDirectory;
            // The directory is deleted after the working directory is restored so that it is no
            // longer current. The recursive flag also removes the files the test wrote.
            Directory.Delete(workDirectory, true);
        }

        [Fact]
        public void OverallWritesMaeAndRmseOfTheFourMethodsAndPrintsTheStatus()
        {
            // Console.Out is swapped for a StringWriter to capture the status lines. The finally
            // block restores it even if Main throws, so later tests print normally.
            TextWriter console = Console.Out;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            int code;
            try
            {
                code = Program.Main(new string[] { "overall", "10", "1" });
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Equal(0, code);
            // With a repeat count of 1, the last status the loop prints is 1.
            Assert.Contains("Repeats finished: 1", printed.ToString());
            string[] lines = File.ReadAllLines(Path.Combine("output", "Overall.txt"));
            Assert.Equal(new string[] { "", "Repeat N = 1", "Density d = 10" }, lines.Take(3));
            double[] mae = Numbers(lines[4].Substring("MAE".Length));
            double[] rmse = Numbers(lines[5].Substring("RMSE".Length));
            Assert.Equal(4, mae.Length);
            Assert.Equal(4, rmse.Length);
            for (int m = 0; m < 4; m++)
            {
                Assert.True(double.IsFinite(mae[m]) && mae[m] > 0);
                // The RMSE of any set of errors is at least their MAE, so this must hold for each
                // method.
                Assert.True(rmse[m] >= mae[m]);
            }
        }

        [Theory]
        [InlineData("true", "200", "TRUE")]
        [InlineData("false", "343", "FALSE")]
        public void DensityWritesTenDensitiesPerMethod(string loadIntensity, string points, string written)
        {
            // The point count written to the file depends on the flag: 200, as passed, when true
            // and 343 when false.
            Assert.Equal(0, Program.Main(new string[] { "density", "200", "1", loadIntensity }));

            string[] lines = File.ReadAllLines(Path.Combine("output", "DensityImpact.txt"));
            Assert.Contains("number of points = " + points, lines);
            Assert.Contains("LoadIntensity = " + written, lines);
            // AssertSeries compares the names with the keys as sequences, so the series must
            // appear in exactly this order, all MAE series before all RMSE series.
            AssertSeries(Series(lines), 10, "maeLUCS", "maeHybrid", "maeIpcc", "maeUpcc", "rmseLUCS", "rmseHybrid", "rmseIpcc", "rmseUpcc");
        }

        [Theory]
        [InlineData("true", "loadImpact.txt")]
        [InlineData("false", "classImpact.txt")]
        public void LoadClassWritesSevenSlicesPerMethod(string parameter, string file)
        {
            // The parameter flag chooses the output file: true writes loadImpact.txt and false
            // writes classImpact.txt.
            Assert.Equal(0, Program.Main(new string[] { "loadclass", "20", "1", parameter }));

            string[] lines = File.ReadAllLines(Path.Combine("output", file));
            AssertSeries(Series(lines), 7, "maeLUCS", "maeHybrid", "maeIpcc", "maeUpcc", "rmseLUCS", "rmseHybrid", "rmseIpcc", "rmseUpcc");
        }

        [Fact]
        public void MissingWritesElevenSeriesThatStartFromTheReferences()
        {
            Assert.Equal(0, Program.Main(new string[] { "missing", "20", "1" }));

            Dictionary<string, double[]> series = Series(File.ReadAllLines(Path.Combine("output", "InputParametersAvailability.txt")));
            AssertSeries(series, 11, "rmseCode0", "rmseCode1", "rmseCode2", "rmseCode3", "rmseCode4", "rmseCode5", "rmseCode6", "rmseCode7", "rmseCode8", "rmseHybrid", "rmseLUCS");
            // A single distinct value means each reference line repeats one number at every one of
            // the 11 steps.
            Assert.Single(series["rmseHybrid"].Distinct());
            Assert.Single(series["rmseLUCS"].Distinct());
            // At step 0 every cell is listed as missing: codes 0 to 4 hide every axis alike.
            for (int code = 1; code <= 4; code++)
            {
                Assert.Equal(series["rmseCode0"][0], series["rmseCode" + code][0]);
            }
        }

        [Fact]
        public void NoiseWritesFiveSeriesThatStartWithoutNoise()
        {
            Assert.Equal(0, Program.Main(new string[] { "noise", "20", "1" }));

            Dictionary<string, double[]> series = Series(File.ReadAllLines(Path.Combine("output", "NoiseInjection.txt")));
            // There are 11 noise steps per series, step 0 being the one without noise.
            AssertSeries(series, 11, "rmseLUCS", "rmseHybrid", "rmseCode0", "rmseCode1", "rmseCode2");
            // At step 0 no cell is shifted, so every code equals plain LUCS.
            for (int code = 0; code <= 2; code++)
            {
                Assert.Equal(series["rmseLUCS"][0], series["rmseCode" + code][0]);
            }
        }

        [Fact]
        public void HeuristicsWritesLucsAndTunedLucsOverTenDensities()
        {
            Assert.Equal(0, Program.Main(new string[] { "heuristics", "1" }));

            string[] lines = File.ReadAllLines(Path.Combine("output", "HeuristicsEvaluation.txt"));
            AssertSeries(Series(lines), 10, "maeLUCS", "maeTunedLUCS", "rmseLUCS", "rmseTunedLUCS");
        }

        [Fact]
        public void LocationsWritesTheRealCellsAndFourPredictedMatrices()
        {
            // The arguments are density 20, repeat 1, uloc 3, sloc 1, then the user location name
            // and the service location name.
            Assert.Equal(0, Program.Main(new string[] { "locations", "20", "1", "3", "1", "SaBrasil", "AsiaTokyo" }));

            string[] lines = File.ReadAllLines(Path.Combine("output", "PredictionsAtSpecificLocations.txt"));
            Assert.Contains("Users locations = SaBrasil", lines);
            Assert.Contains("Services locations = AsiaTokyo", lines);
            Dictionary<string, double[]> matrices = Series(lines);
            AssertSeries(matrices, 49, "Real", "LUCS", "Hybrid", "Ipcc", "Upcc");
            // Real[load, class] is the cell of block load, line class and the AsiaTokyo column
            // in the user location's file.
            string[] input = File.ReadAllLines(Path.Combine("input", "SaBrasil.txt"));
            for (int load = 0; load < 7; load++)
            {
                for (int serviceClass = 0; serviceClass < 7; serviceClass++)
                {
                    double cell = double.Parse(input[load * 8 + serviceClass].Split('\t')[1], CultureInfo.InvariantCulture);
                    // Numbers reads the nested braces row by row, so the matrix is flattened
                    // row-major and cell [load, class] sits at load * 7 + class.
                    Assert.Equal(cell, matrices["Real"][load * 7 + serviceClass]);
                }
            }
        }

        [Theory]
        [InlineData("")]
        [InlineData("forecast 10 1")]
        [InlineData("overall 10")]
        [InlineData("density 200 1 yes")]
        public void UsagePathReturnsOneAndWritesNothing(string commandLine)
        {
            TextWriter error = Console.Error;
            StringWriter printed = new StringWriter();
            Console.SetError(printed);
            try
            {
                // RemoveEmptyEntries turns the empty command line into an empty args array, which
                // exercises the args.Length == 0 path.
                Assert.Equal(1, Program.Main(commandLine.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
            }
            finally
            {
                Console.SetError(error);
            }

            Assert.StartsWith("Usage", printed.ToString());
            // The usage path must return before any experiment starts, so output/ stays empty.
            Assert.Empty(Directory.GetFiles("output"));
        }

        private static double[] Numbers(string text)
        {
            // Matches an optional minus, digits, an optional fraction and an optional exponent
            // with a capital E. Each match is parsed with the invariant culture, so the decimal
            // point is a dot whatever the machine's culture.
            return Regex.Matches(text, @"-?\d+(\.\d+)?(E[-+]?\d+)?").Select(m => double.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// The Wolfram lines "name = {...};" of a result file, each with its numbers in order.
        /// </summary>
        private static Dictionary<string, double[]> Series(string[] lines)
        {
            Dictionary<string, double[]> series = new Dictionary<string, double[]>();
            foreach (string line in lines)
            {
                // Group 1 is the series name and group 2 is everything inside the outer braces,
                // nested braces included. Lines of any other shape, such as headers, are skipped.
                Match match = Regex.Match(line, @"^(\w+) = (\{.*\});$");
                if (match.Success)
                {
                    // Only the braces are passed to Numbers, because names like rmseCode0 contain
                    // digits the regex would pick up. Add throws on a repeated name, so a file
                    // that lists one series twice fails the test.
                    series.Add(match.Groups[1].Value, Numbers(match.Groups[2].Value));
                }
            }
            return series;
        }

        private static void AssertSeries(Dictionary<string, double[]> series, int count, params string[] names)
        {
            // Both the set of names and their order must match.
            Assert.Equal(names, series.Keys);
            foreach (double[] values in series.Values)
            {
                Assert.Equal(count, values.Length);
                // Every value must be finite and non-negative, which rules out NaN from an empty
                // average and negative errors.
                Assert.All(values, value => Assert.True(double.IsFinite(value) && value >= 0));
            }
        }
    }
}

/*
 * Appends evaluation results as plain-text blocks to files in an "output" folder under the working
 * directory, with one file per kind of experiment. Every writer opens its file in append mode and
 * writes a blank separator line, a header with the run settings, and then result rows. The jagged
 * and multidimensional result arrays are turned into lines by the class's getWolframOutput
 * helpers, each writer calling the variant that matches its file. Because nothing is overwritten,
 * results from repeated runs pile up in the same files.
 */
using System;
using System.IO;

namespace LUCS_Evaluation
{
    partial class DataWriter
    {
        /// <summary>
        /// The path is built by plain concatenation, and StreamWriter does not create folders, so
        /// the output directory must already exist or every writer throws
        /// DirectoryNotFoundException.
        /// </summary>
        private string currentDirectory = Environment.CurrentDirectory + "/output/";

        public DataWriter() { }

        public void writeEvaluationOverAll(int density, int repeat, double[] mae, double[] rmse)
        {
            // The second argument true opens the file for appending, which keeps earlier runs; the
            // blank line written next keeps the blocks apart.
            TextWriter tw = new StreamWriter(currentDirectory + "Overall.txt", true);
            tw.WriteLine();
            tw.WriteLine("Repeat N = " + repeat);
            tw.WriteLine("Density d = " + density);
            //Name of Methods
            string line1 = "Measure" + "\t" + " LUCS" + "\t" + " Hybrid" + "\t" + " Ipcc" + " \t" + "Upcc";
            // Columns follow the header order, so index 0 is LUCS, 1 Hybrid, 2 Ipcc and 3 Upcc; an
            // mae or rmse array with fewer than four entries throws IndexOutOfRangeException here.
            string line2 = "MAE" + "\t" + mae[0] + "\t" + mae[1] + "\t" + mae[2] + "\t" + mae[3];
            string line3 = "RMSE" + "\t" + rmse[0] + "\t" + rmse[1] + "\t" + rmse[2] + "\t" + rmse[3];
            tw.WriteLine(line1);
            tw.WriteLine(line2);
            tw.WriteLine(line3);
            tw.Close();
        }

        /// <summary>
        /// MAE and RMSE are written as separate blocks, each converted by the same helper with a
        /// label that tells the two apart.
        /// </summary>
        public void writeEvaluateDensityImpact(int numberOfPoints, int repeat, bool loadIntensity, double[][] mae, double[][] rmse)
        {
            TextWriter tw = new StreamWriter(currentDirectory + "DensityImpact.txt", true);
            tw.WriteLine();
            tw.WriteLine("Repeat N = " + repeat);
            tw.WriteLine("number of points = " + numberOfPoints);
            // The flag is written as the literal TRUE or FALSE, not the default bool text "True"
            // or "False".
            tw.WriteLine("LoadIntensity = " + (loadIntensity ? "TRUE" : "FALSE"));
            tw.WriteLine("MAE Values");
            foreach (string lineMAE in getWolframOutput(mae, "mae"))
            {
                tw.WriteLine(lineMAE);
            }
            tw.WriteLine("RMSE Values");
            foreach (string lineRMSE in getWolframOutput(rmse, "rmse"))
            {
                tw.WriteLine(lineRMSE);
            }
            tw.Close();
        }

        public void writeEvaluateLoadClassImpact(int density, int repeat, double[][] mae, double[][] rmse, bool parameter)
        {
            // The parameter flag only picks the file, with true giving loadImpact.txt and false
            // giving classImpact.txt; the contents follow the same layout in both cases.
            TextWriter tw = new StreamWriter(currentDirectory + (parameter ? "loadImpact.txt" : "classImpact.txt"), true);
            tw.WriteLine();
            tw.WriteLine("Repeat N = " + repeat);
            tw.WriteLine("Density d = " + density);
            tw.WriteLine("MAE Values");
            foreach (string lineMAE in getWolframOutput(mae, "mae"))
            {
                tw.WriteLine(lineMAE);
            }
            tw.WriteLine("RMSE Values");
            foreach (string lineRMSE in getWolframOutput(rmse, "rmse"))
            {
                tw.WriteLine(lineRMSE);
            }
            tw.Close();
        }

        /// <summary>
        /// Only RMSE is recorded for this experiment, and it is formatted by its own helper instead
        /// of the shared one.
        /// </summary>
        public void writeEvaluateMissingParams(int density, int repeat, double[][] rmse)
        {
            TextWriter tw = new StreamWriter(currentDirectory + "InputParametersAvailability.txt", true);
            tw.WriteLine();
            tw.WriteLine("Repeat N = " + repeat);
            tw.WriteLine("Density d = " + density);
            tw.WriteLine("RMSE Values");
            foreach (string lineRMSE in getWolframOutputMissing(rmse, "rmse"))
            {
                tw.WriteLine(lineRMSE);
            }
            tw.Close();
        }

        public void writeEvaluateNoiseInjected(int density, int repeat, double[][] rmse)
        {
            TextWriter tw = new StreamWriter(currentDirectory + "NoiseInjection.txt", true);
            tw.WriteLine();
            tw.WriteLine("Repeat N = " + repeat);
            tw.WriteLine("Density d = " + density);
            tw.WriteLine("RMSE Values");
            foreach (string lineRMSE in getWolframOutputNoise(rmse, "rmse"))
            {
                tw.WriteLine(lineRMSE);
            }
            tw.Close();
        }

        /// <summary>
        /// Unlike the other writers, the header has no density line, only the repeat count.
        /// </summary>
        public void writeEvaluateHeuristics(int repeat, double[][] mae, double[][] rmse)
        {
            TextWriter tw = new StreamWriter(currentDirectory + "HeuristicsEvaluation.txt", true);
            tw.WriteLine();
            tw.WriteLine("Repeat N = " + repeat);
            tw.WriteLine("MAE Values");
            foreach (string lineMAE in getWolframOutputHeuristics(mae, "mae"))
            {
                tw.WriteLine(lineMAE);
            }
            tw.WriteLine("RMSE Values");
            foreach (string lineRMSE in getWolframOutputHeuristics(rmse, "rmse"))
            {
                tw.WriteLine(lineRMSE);
            }
            tw.Close();
        }

        /// <summary>
        /// The user and service location strings are written exactly as given, above the rows built
        /// from the array of two-dimensional value grids.
        /// </summary>
        public void writeEvaluateAtLocations(int repeat, int density, double[][,] values, string uloc, string sloc)
        {
            TextWriter tw = new StreamWriter(currentDirectory + "PredictionsAtSpecificLocations.txt", true);
            tw.WriteLine();
            tw.WriteLine("Repeat N = " + repeat);
            tw.WriteLine("Density d = " + density);

            tw.WriteLine("Users locations = " + uloc);
            tw.WriteLine("Services locations = " + sloc);

            foreach (string line in getWolframOutputLocations(values))
            {
                tw.WriteLine(line);
            }
            tw.Close();
        }
    }
}

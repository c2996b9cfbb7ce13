using System;

namespace LUCS_Evaluation
{
    /// <summary>
    /// Formats the result arrays as Wolfram Language lists, one line per series, in the order in
    /// which Evaluator hands them over.
    /// </summary>
    partial class DataWriter
    {
        private string[] getWolframOutput(double[][] values, string name)
        {
            return getWolframSeries(values, name, new string[] { "LUCS", "Hybrid", "Ipcc", "Upcc" });
        }

        private string[] getWolframOutputMissing(double[][] values, string name)
        {
            // Codes 0 to 8 of calculateRMSEMissing, then the two reference lines.
            return getWolframSeries(values, name, new string[] { "Code0", "Code1", "Code2", "Code3", "Code4", "Code5", "Code6", "Code7", "Code8", "Hybrid", "LUCS" });
        }

        private string[] getWolframOutputNoise(double[][] values, string name)
        {
            // Codes 0, 1 and 2 of calculateRMSENoise: class shifted, load shifted, both.
            return getWolframSeries(values, name, new string[] { "LUCS", "Hybrid", "Code0", "Code1", "Code2" });
        }

        private string[] getWolframOutputHeuristics(double[][] values, string name)
        {
            return getWolframSeries(values, name, new string[] { "LUCS", "TunedLUCS" });
        }

        /// <summary>
        /// One line per method, e.g. maeLUCS = {0.041, 0.029};
        /// </summary>
        private string[] getWolframSeries(double[][] values, string name, string[] methods)
        {
            string[] lines = new string[methods.Length];
            for (int m = 0; m < methods.Length; m++)
            {
                lines[m] = name + methods[m] + " = {" + String.Join(", ", values[m]) + "};";
            }
            return lines;
        }

        /// <summary>
        /// One line per matrix, e.g. Real = {{...}, {...}};, a row per load level (first index)
        /// and a column per service class (second index).
        /// </summary>
        private string[] getWolframOutputLocations(double[][,] values)
        {
            string[] names = new string[] { "Real", "LUCS", "Hybrid", "Ipcc", "Upcc" };
            string[] lines = new string[names.Length];
            for (int m = 0; m < names.Length; m++)
            {
                string[] rows = new string[values[m].GetLength(0)];
                for (int i = 0; i < rows.Length; i++)
                {
                    string[] cells = new string[values[m].GetLength(1)];
                    for (int k = 0; k < cells.Length; k++)
                    {
                        cells[k] = values[m][i, k].ToString();
                    }
                    rows[i] = "{" + String.Join(", ", cells) + "}";
                }
                lines[m] = names[m] + " = {" + String.Join(", ", rows) + "};";
            }
            return lines;
        }
    }
}

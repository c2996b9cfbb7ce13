/*
 * Reads seven tab-separated files, one per first index, into a 7×7×7×7 array indexed [file, block,
 * row, column]. Each block is seven lines of seven values followed by one skipped line; with
 * loadIntensity false only block 0 is read and the rest stays zero.
 */
namespace LUCS_Evaluation
{
    using System;
    using System.IO;

    internal class DataLoader
    {
        private string currentDirectory = Environment.CurrentDirectory;
        private string[] files = new string[] { @"/input/AsiaSingapore.txt", @"/input/AsiaTokyo.txt", @"/input/EuIreland.txt", @"/input/SaBrasil.txt", @"/input/UsEastVirginia.txt", @"/input/UsWestCalifornia.txt", @"/input/UsWestOregon.txt" };
        private static int RANK = 7;

        public DataLoader()
        {
        }

        public double[,,,] loadDataFromFiles(bool loadIntensity)
        {
            double[,,,] A = new double[RANK, RANK, RANK, RANK];
            for (int u = 0; u < RANK; u++)
            {
                // Each path already starts with a slash, so plain concatenation with the working
                // directory forms the full path.
                string[] data = File.ReadAllLines(this.currentDirectory + this.files[u]);
                int h = 0;
                for (int k = 0; (k < RANK) && (loadIntensity || (k < 1)); k++)
                {
                    for (int i = 0; i < RANK; i++)
                    {
                        string[] ratings = data[h].Split('\t');
                        for (int j = 0; j < RANK; j++)
                        {
                            A[u, k, i, j] = Convert.ToDouble(ratings[j]);
                        }
                        h++;
                        if (i == (RANK - 1))
                        {
                            h++;
                        }
                    }
                }
            }
            return A;
        }
    }
}

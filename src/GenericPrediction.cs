using System.Linq;
using System.Collections;

namespace LUCS_Evaluation
{
    /// <summary>
    /// Base for the prediction algorithms. Every virtual here returns 0, so a subclass that
    /// overrides only some of them reports 0 error for the rest.
    /// </summary>
    class GenericPrediction
    {
        /// <summary>
        /// Every axis of the 4-D statistics holds RANK positions, and convertToIndexes decodes flat
        /// positions with it, so it must match the data's size.
        /// </summary>
        protected static int RANK = 7; // this is the size of the matrix

        public GenericPrediction()
        {

        }

        public virtual double calculateRMSE(ArrayList testingSet)
        {
            return 0;
        }

        public virtual double calculateMAE(ArrayList testingSet)
        {
            return 0;
        }

        public virtual double predictionInPoint(int user, int overload, int serviceClass, int serviceLoc)
        {
            return 0;
        }

        //calculates the max - min similarity 
        protected int[] sortSimilarity(double[] similarity, int dim)
        {
            // Starts as the identity order; it is permuted along with similarity so each sorted
            // value keeps its original position.
            int[] indexes = new int[dim];
            for (int i = 0; i < dim; i++)
                indexes[i] = i;

            // Sorts similarity in place, largest first, by exchange sort. The caller's array is
            // modified and afterwards is read by rank, not by position.
            for (int i = 0; i < similarity.Length; ++i)
            {
                for (int j = i + 1; j < similarity.Length; j++)
                {
                    if (similarity[j] > similarity[i])
                    {//swap similarity
                        int aux = indexes[i];
                        indexes[i] = indexes[j];
                        indexes[j] = aux;

                        double auxD = similarity[i];
                        similarity[i] = similarity[j];
                        similarity[j] = auxD;
                    }
                }
            }

            return indexes;
        }

        /// <summary>
        /// Splits a flat position in base RANK into [uLoc, overload, sClass, sLoc], most
        /// significant first. With RANK 7, 1000 gives 2, 6, 2, 6 because 2*343 + 6*49 + 2*7 + 6 =
        /// 1000.
        /// </summary>
        protected int[] convertToIndexes(int random)
        {
            int[] res = new int[4];
            res[0] = random / (RANK * RANK * RANK);
            int aux = random - (res[0] * RANK * RANK * RANK);
            res[1]= aux / (RANK * RANK);
            aux = aux - (res[1] * (RANK * RANK));
            res[2] = aux / RANK;
            res[3] = aux - (res[2] *RANK);

            return res;
        }

        // evaluation from missing for all benchmarks, but needs a concreted implementation for each algorithm
        public virtual double calculateMAEMissing(ArrayList testingSet, ArrayList missing, int missingCode)
        {
            return 0;
        }

        // evaluation from missing for all benchmarks, but needs a concreted implementation for each algorithm 
        public virtual double calculateRMSEMissing(ArrayList testingSet, ArrayList missing, int missingCode)
        {
            return 0;
        }

        // evaluation from noise for all benchmarks, but needs a concreted implementation for each algorithm 
        public virtual double calculateMAENoise(ArrayList testingSet, ArrayList noised, int noiseCode)
        {
            return 0;
        }

        // evaluation from noise for all benchmarks, but needs a concreted implementation for each algorithm 
        public virtual double calculateRMSENoise(ArrayList testingSet, ArrayList noised, int noiseCode)
        {
            return 0;
        }
    }
}

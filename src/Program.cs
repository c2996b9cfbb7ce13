/*
 * Turns the command line into one Evaluator call, runs that call on a worker thread and polls the
 * evaluator's status counter from the main thread, printing it each time it changes.
 * parseExperiment returns null for an unknown experiment or bad arguments. In that case Main
 * prints the usage text to standard error and returns 1 without starting a thread. Otherwise Main
 * returns 0 once the worker has ended. After starting the worker, the main thread reads the shared
 * Evaluator only through its status field.
 */
namespace LUCS_Evaluation
{
    using System;
    using System.Threading;

    /// <summary>
    /// The start: runs the experiment named on the command line on a worker thread and prints
    /// Evaluator.status each time it changes. Input and output are relative to the working
    /// directory.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Lists each experiment with its arguments in the same order that parseExperiment reads
        /// them from args.
        /// </summary>
        private static string usage = "Usage: dotnet run --project src -- <experiment> <arguments>" + Environment.NewLine
            + "  overall <density> <repeat>" + Environment.NewLine
            + "  density <numberOfPoints> <repeat> <loadIntensity: true/false>" + Environment.NewLine
            + "  loadclass <density> <repeat> <parameter: true/false>" + Environment.NewLine
            + "  missing <density> <repeat>" + Environment.NewLine
            + "  noise <density> <repeat>" + Environment.NewLine
            + "  heuristics <repeat>" + Environment.NewLine
            + "  locations <density> <repeat> <uloc> <sloc> <uName> <sName>";

        internal static int Main(string[] args)
        {
            Evaluator evaluator = new Evaluator();
            ThreadStart experiment = parseExperiment(evaluator, args);
            if (experiment == null)
            {
                Console.Error.WriteLine(usage);
                return 1;
            }
            Thread worker = new Thread(experiment);
            worker.Start();
            // Starts at 0, so nothing is printed until the worker has moved status away from 0.
            int shown = 0;
            bool finished = false;
            while (!finished)
            {
                // Join waits up to 100 ms and returns true once the worker has ended. The status
                // is read once more after that last join, so the final count is always printed
                // before Main returns.
                finished = worker.Join(100);
                // Volatile.Read makes each poll see the value the worker thread last wrote rather
                // than a value cached by this thread.
                int status = Volatile.Read(ref evaluator.status);
                if (status != shown)
                {
                    shown = status;
                    Console.WriteLine("Repeats finished: " + status);
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the Evaluator call for the arguments, or null when the experiment is unknown,
        /// the count of arguments is wrong or one doesn't parse.
        /// </summary>
        private static ThreadStart parseExperiment(Evaluator evaluator, string[] args)
        {
            int density, numberOfPoints, repeat, uloc, sloc;
            bool flag;
            // An empty args array maps to the empty string, which matches no case and falls
            // through to null.
            switch (args.Length == 0 ? "" : args[0])
            {
                case "overall":
                    // Each case checks the exact argument count before parsing anything. The
                    // lambda captures the locals parsed in that branch, so the call runs later on
                    // the worker with those values.
                    if (args.Length == 3 && int.TryParse(args[1], out density) && int.TryParse(args[2], out repeat))
                        return () => evaluator.evaluateOverAll(density, repeat);
                    break;
                case "density":
                    // bool.TryParse accepts only true or false, ignoring case, so a value such as
                    // yes sends the user to the usage text.
                    if (args.Length == 4 && int.TryParse(args[1], out numberOfPoints) && int.TryParse(args[2], out repeat) && bool.TryParse(args[3], out flag))
                        return () => evaluator.evaluateDensityImpact(numberOfPoints, repeat, flag);
                    break;
                case "loadclass":
                    if (args.Length == 4 && int.TryParse(args[1], out density) && int.TryParse(args[2], out repeat) && bool.TryParse(args[3], out flag))
                        return () => evaluator.evaluateLoadClassImpact(density, repeat, flag);
                    break;
                case "missing":
                    if (args.Length == 3 && int.TryParse(args[1], out density) && int.TryParse(args[2], out repeat))
                        return () => evaluator.evaluateMissingParameters(density, repeat);
                    break;
                case "noise":
                    if (args.Length == 3 && int.TryParse(args[1], out density) && int.TryParse(args[2], out repeat))
                        return () => evaluator.evaluateNoiseInjection(density, repeat);
                    break;
                case "heuristics":
                    if (args.Length == 2 && int.TryParse(args[1], out repeat))
                        return () => evaluator.evaluateHeuristics(repeat);
                    break;
                case "locations":
                    if (args.Length == 7 && int.TryParse(args[1], out density) && int.TryParse(args[2], out repeat) && int.TryParse(args[3], out uloc) && int.TryParse(args[4], out sloc))
                        return () => evaluator.evaluateAtLocations(density, repeat, uloc, sloc, args[5], args[6]);
                    break;
            }
            // Reached for an unknown experiment name or any failed count or parse check, because
            // each case only breaks on failure.
            return null;
        }
    }
}

/*
 * Keeps named stopwatches in static dictionaries so any code can time a section by name. Start
 * creates or restarts the stopwatch, lap reports the time so far with a per-name lap number and
 * leaves it running, and stop halts it and reports the elapsed milliseconds. Each report reads
 * "name: Nms" and is either returned, written to the console or sent to an NLog logger.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using ZalroLin.Properties;
using NLog;

namespace ZalroLin.Utils
{
    class Crono
    {
        /// <summary>
        /// Created on the first start call and holds one stopwatch per name for the life of the
        /// process.
        /// </summary>
        private static Dictionary<string, Stopwatch> cronometri;
        /// <summary>
        /// Holds the next lap number for each name; a name with no entry is on lap 1. Neither start
        /// nor stop resets it.
        /// </summary>
        private static Dictionary<string, int> laps;

        /// <summary>
        /// If the stopwatch is already running it is left alone, so a second start keeps the
        /// original timing. If it is stopped it is reset to zero and started again.
        /// </summary>
        public static void start(string nomeCronometro)
        {
            if (cronometri == null)
            {
                cronometri = new Dictionary<string, Stopwatch>();
            }
            if (!cronometri.ContainsKey(nomeCronometro))
            {
                cronometri.Add(nomeCronometro, Stopwatch.StartNew());
            }
            else if (!cronometri[nomeCronometro].IsRunning)
            {
                cronometri[nomeCronometro].Restart();
            }
        }
        private static int currentlap(string nomeCronometro)
        {
            if (laps == null)
            {
                laps = new Dictionary<string, int>();
            }
            return laps.ContainsKey(nomeCronometro) ? laps[nomeCronometro] : 1;
        }
        private static void inclap(string nomeCronometro)
        {
            int numlap = currentlap(nomeCronometro);
            if (laps.ContainsKey(nomeCronometro))
            {
                laps[nomeCronometro] = numlap+1;
            }
            else
            {
                laps.Add(nomeCronometro, numlap + 1);
            }
        }
        /// <summary>
        /// Increments the counter and then returns the total time since start, so laps are
        /// cumulative, not split times.
        /// </summary>
        private static long lap(string nomeCronometro)
        {
            inclap(nomeCronometro);
            return cronometri.ContainsKey(nomeCronometro) ? cronometri[nomeCronometro].ElapsedMilliseconds : 0;
        }
        public static string lapString(string nomeCronometro)
        {
            // Arguments are evaluated left to right, so the label takes the lap number before
            // lap() increments it. After start("a"), the first call gives "a lap1: ...ms" and the
            // second gives "a lap2: ...ms".
            return formatta(nomeCronometro + " lap" + currentlap(nomeCronometro), lap(nomeCronometro));
        }

        public static void lapConsole(string nomeCronometro)
        {

            Console.WriteLine(lapString(nomeCronometro));
        }
        public static void lapLogInfo(string nomeCronometro, Logger logger)
        {
            logger.Info(lapString(nomeCronometro));
        }
        public static void lapLogDebug(string nomeCronometro, Logger logger)
        {
            logger.Debug(lapString(nomeCronometro));
        }
        /// <summary>
        /// Returns 0 for a name that was never started.
        /// </summary>
        private static long stop(string nomeCronometro)
        {
            if (cronometri.ContainsKey(nomeCronometro))
            {
                cronometri[nomeCronometro].Stop();
                return cronometri[nomeCronometro].ElapsedMilliseconds;
            }
            return 0;
        }
        public static string stopString(string nomeCronometro)
        {

            return formatta(nomeCronometro, stop(nomeCronometro));
        }
        public static void stopConsole(string nomeCronometro)
        {

            Console.WriteLine(stopString(nomeCronometro));
        }
        public static void stopLogInfo(string nomeCronometro, Logger logger)
        {

            logger.Info(stopString(nomeCronometro));
        }
        public static void stopLogDebug(string nomeCronometro, Logger logger)
        {

            logger.Debug(stopString(nomeCronometro));
        }
        private static string formatta(string nome, long ms)
        {
            return string.Format("{0}: {1}ms", nome, ms);
        }


    }
}

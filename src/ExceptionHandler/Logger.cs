/*
 * A single Logger is created on first getInstance and shared. initialize closes any open log,
 * creates the folder if needed and appends to Welletra.log there. AutoFlush writes each line to
 * the file as soon as it is written.
 */
using System;
using System.IO;

namespace ExceptionHandler
{
    /// <summary>
    /// The program's log: one file in the folder given at start, open until uninitialize.
    /// </summary>
    public class Logger
    {
        private static Logger instance;
        private StreamWriter writer;

        public static Logger getInstance()
        {
            if (instance == null)
            {
                instance = new Logger();
            }
            return instance;
        }

        public void initialize(string folder)
        {
            try
            {
                // Closing first means calling initialize again does not leave the earlier file
                // open.
                uninitialize();
                Directory.CreateDirectory(folder);
                writer = new StreamWriter(Path.Combine(folder, "Welletra.log"), true);
                writer.AutoFlush = true;
                writer.WriteLine(DateTime.Now + " log opened");
            }
            catch (Exception)
            {
                // If opening fails the logger has no writer, and uninitialize then does nothing.
                writer = null;
            }
        }

        public void uninitialize()
        {
            if (writer != null)
            {
                writer.WriteLine(DateTime.Now + " log closed");
                writer.Close();
                writer = null;
            }
        }
    }
}

/*
 * Timestamped debug messages are queued and written to a text file by a background thread, but
 * only while Enabled is true. Add stamps each message with the shared stopwatch and the calling
 * assembly, then queues it under queueLock. ProcessQueue takes entries off that queue and appends
 * them to FileName. Enabled must be true before Start, since Start and ProcessQueue otherwise do
 * nothing. Stop only sets a flag, after which the worker writes out what is left and exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Advanced.Debug
{
    public class AdvancedDebug
    {
        private static Thread printThread;
        /// <summary>
        /// The worker thread reads this flag to end its loop; Start clears it and Stop sets it.
        /// </summary>
        private static bool stopping = false;
        private static readonly object queueLock = new object();

        public static String FileName { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/ServiceTool.txt";
        public static Stopwatch StopWatch { get; set; } = new Stopwatch();
        private static Queue<String> MessageQueue { get; set; } = new Queue<string>();
        public static Boolean Enabled { get; set; } = false;

        public static void Add(String message)
        {
            if (Enabled)
            {
                var name = Assembly.GetCallingAssembly().FullName;

                // For example "1520 - <assembly name> Message: hi \r\n"; the time reads 0 if Start
                // never ran the stopwatch.
                String output = $"{StopWatch.ElapsedMilliseconds.ToString()} - {name} Message: {message} \r\n";
                lock (queueLock)
                {
                    MessageQueue.Enqueue(output);
                }
            }
        }

        public static void Message(String message)
        {
            if (Enabled)
            {
                var name = Assembly.GetCallingAssembly().FullName;

                Console.WriteLine("Assembly: {0} Message: {1}", name, message);
            }
        }

        public static void ToFile(String message)
        {
            if (Enabled)
            {
                // The file is reopened for every message in append mode, which creates it if it is
                // absent.
                FileStream fileStream = new FileStream(FileName, FileMode.Append, FileAccess.Write);

                // Encode the data using UTF-8
                byte[] encodedString = Encoding.UTF8.GetBytes(message);

                // Write the encoded string to
                // the file stream
                fileStream.Write(encodedString, 0, encodedString.Length);
                fileStream.Close();
            }
        }

        private static void ProcessQueue()
        {
            if (Enabled)
            {
                // At most one entry is written per pass and each pass sleeps 1 ms, so a burst of
                // messages drains gradually.
                while (stopping == false)
                {
                    String next = null;
                    lock (queueLock)
                    {
                        if (MessageQueue.Count > 0)
                        {
                            next = MessageQueue.Dequeue();
                        }
                    }

                    if (next != null)
                    {
                        ToFile(next);
                    }

                    Thread.Sleep(1);
                }

                // Entries left after Stop are written while holding the lock, so concurrent Add
                // calls wait until this flush ends.
                lock (queueLock)
                {
                    if (MessageQueue.Count > 0)
                    {
                        foreach (String message in MessageQueue)
                        {
                            ToFile(message);
                        }
                        MessageQueue.Clear();
                    }
                }
            }
        }

        public static void Start()
        {
            if (Enabled)
            {
                stopping = false;
                StopWatch.Start();
                printThread = new Thread(new ThreadStart(ProcessQueue));
                printThread.Start();
            }
        }

        public static void Stop()
        {
            if (Enabled)
            {
                stopping = true;
            }
        }

        public static String Pretty(MemoryStream memoryStream)
        {
            String textOutput = "\r\n";
            if (Enabled)
            {
                int counter = 0;

                // BitConverter yields text such as "0A-FF-10", so splitting on dashes gives one
                // two-digit hex token per byte.
                string[] words = BitConverter.ToString(memoryStream.ToArray()).Split('-');

                foreach (string word in words)
                {
                    textOutput += word;
                    // Fifteen tokens get a trailing space and the sixteenth a line break, giving
                    // 16 bytes per line; an empty stream yields "\r\n ".
                    if (counter < 15)
                    {
                        textOutput += " ";
                        counter++;
                    }
                    else
                    {
                        textOutput += "\r\n";
                        counter = 0;
                    }
                }
            }
            return textOutput;
        }
    }
}

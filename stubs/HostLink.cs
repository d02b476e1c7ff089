// The link between the stand-ins and the Host (the stand-in phone): lines it prints, questions it answers,
// and what its device commands feed to the stand-in readers and camera.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Stubs
{
    public static class HostLink
    {
        private static readonly object Gate = new object();
        private static readonly Queue<TaskCompletionSource<string>> Questions = new Queue<TaskCompletionSource<string>>();

        /// <summary>Raised for each line a stand-in prints (toasts, alerts, the launcher...).</summary>
        public static event Action<string> Printed;

        /// <summary>Fed by the Host's device commands; each stand-in reader listens while it is connected.</summary>
        public static event Action<string[]> Rfid;
        public static event Action<string> Barcode;
        /// <summary>The phone's own scanner (DataWedge): it reads a barcode only while no reader's scanner listens.</summary>
        public static event Action<string> PhoneBarcode;
        public static event Action<bool> Trigger;
        public static event Action<string> Camera;

        public static void Print(string line)
        {
            lock (Gate)
            {
                Console.WriteLine(line);
                Console.Out.Flush();
            }
            Printed?.Invoke(line);
        }

        /// <summary>Prints the question and waits for the Host's "answer TEXT".</summary>
        public static Task<string> Ask(string line)
        {
            var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (Gate)
            {
                Questions.Enqueue(answer);
            }
            Print(line);
            return answer.Task;
        }

        /// <summary>Answers the oldest open question; false when none is open.</summary>
        public static bool Answer(string text)
        {
            TaskCompletionSource<string> answer;
            lock (Gate)
            {
                if (Questions.Count == 0)
                {
                    return false;
                }
                answer = Questions.Dequeue();
            }
            answer.SetResult(text);
            return true;
        }

        public static bool HasQuestion
        {
            get { lock (Gate) { return Questions.Count > 0; } }
        }

        public static void FeedRfid(string[] epcs) => Rfid?.Invoke(epcs);
        public static void FeedBarcode(string data)
        {
            // Only the scanner of the reader connected last (the last to listen) reads it.
            var readers = Barcode?.GetInvocationList();
            if (readers != null)
            {
                ((Action<string>)readers[readers.Length - 1])(data);
            }
            else
            {
                PhoneBarcode?.Invoke(data);
            }
        }

        public static void FeedTrigger(bool pressed) => Trigger?.Invoke(pressed);
        public static void FeedCamera(string text) => Camera?.Invoke(text);
    }
}

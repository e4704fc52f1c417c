using System;
using Cef.MyRecorder.Pipe.ComHelper;

namespace PlayRecord
{
    /// <summary>
    /// Starts the recorder, plays one record in it and closes it again.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: PlayRecord <path of Cef.MyRecorder.exe> <record name, .json or .xkts path>");
                return 2;
            }

            var recorder = new MyRecorderComHelper();
            recorder.setRecorderAppPath(args[0]);

            var result = recorder.open(true);
            if (result != 1)
            {
                Console.WriteLine("open failed ({0}): {1}", result, recorder.getLastError());
                return 1;
            }

            result = recorder.play(args[1]);
            if (result == 1)
            {
                Console.WriteLine("play succeeded: {0}", args[1]);
            }
            else
            {
                Console.WriteLine("play failed ({0}): {1}", result, recorder.getLastError());
            }

            recorder.close();
            return result == 1 ? 0 : 1;
        }
    }
}

using System;
using System.IO;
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

            // A record file given relative to this folder goes as its full path; a bare name is
            // looked up in the recorder's save directory.
            var record = File.Exists(args[1]) ? Path.GetFullPath(args[1]) : args[1];
            result = recorder.play(record);
            if (result == 1)
            {
                Console.WriteLine("play succeeded: {0}", record);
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

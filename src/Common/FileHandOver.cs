using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>
    /// The file a start was given, and its hand-over from a second start to the running program
    /// over a named pipe (the second start writes the path, or nothing, and closes).
    /// </summary>
    internal static class FileHandOver
    {
        /// <summary>One program per user: the name of its pipe and of its single-instance mutex.</summary>
        internal static readonly string Name = "PellaRa.BridaRa.View.UI." + Environment.UserName;

        /// <summary>The first argument after the program that names an existing file, as a full path; null if none.</summary>
        internal static string GetFilePath(string[] args)
        {
            string file = args.Skip(1).FirstOrDefault(a => !string.IsNullOrWhiteSpace(a) && File.Exists(a));
            return file == null ? null : Path.GetFullPath(file);
        }

        /// <summary>Sends the path (null: none) to the program listening on the pipe; false when none answers in time.</summary>
        internal static bool Send(string pipeName, string path, int timeoutMilliseconds)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    client.Connect(timeoutMilliseconds);
                    byte[] bytes = Encoding.UTF8.GetBytes(path ?? "");
                    client.Write(bytes, 0, bytes.Length);
                    client.Flush();
                    return true;
                }
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException)
            {
                AppHelper.Logger.Error(ex);
                return false;
            }
        }

        /// <summary>Listens on the pipe on a background thread and hands each path received (empty: none) to the action there.</summary>
        internal static void Listen(string pipeName, Action<string> received)
        {
            new Thread(() =>
            {
                NamedPipeServerStream next = null;
                while (true)
                {
                    try
                    {
                        var current = next ?? NewServer(pipeName);
                        next = null;
                        current.WaitForConnection();
                        // The next instance listens before this one closes, so no start is lost in between.
                        next = NewServer(pipeName);
                        string path;
                        using (var reader = new StreamReader(current, Encoding.UTF8))
                        {
                            path = reader.ReadToEnd();
                        }
                        received(path);
                    }
                    catch (Exception ex)
                    {
                        AppHelper.Logger.Error(ex);
                        Thread.Sleep(1000);
                    }
                }
            })
            { IsBackground = true, Name = "FileHandOver" }.Start();
        }

        private static NamedPipeServerStream NewServer(string pipeName)
        {
            return new NamedPipeServerStream(pipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances);
        }
    }
}

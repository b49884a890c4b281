/*
 * Stand-in for the WinSCP console program, which is not served for this machine.
 * It runs the script commands that SFTP.cs writes to its standard input against a
 * local folder that stands for the vendor's SFTP site (the session name is that
 * folder), and writes WinSCP's XML log when started with /log=FILE.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace WinSCP
{
    class Program
    {
        private const string ns = "http://winscp.net/schema/session/1.0";

        private static string root = null;
        private static string remoteDir = "/";
        private static XmlWriter log = null;

        static int Main(string[] args)
        {
            foreach (string arg in args)
            {
                if (arg.StartsWith("/log="))
                {
                    log = XmlWriter.Create(arg.Substring(5).Trim('"'), new XmlWriterSettings { Indent = true });
                    log.WriteStartElement("session", ns);
                }
            }
            bool batchAbort = false;
            int exitCode = 0;
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                List<string> words = split(line);
                if (words.Count == 0) continue;
                Console.WriteLine("> " + line.Trim());
                try
                {
                    if (words[0] == "option")
                    {
                        if (words.Count > 2 && words[1] == "batch") batchAbort = words[2] == "abort";
                    }
                    else run(words);
                    Console.WriteLine("OK");
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error: " + e.Message);
                    if (log != null) log.WriteElementString("message", ns, e.Message);
                    exitCode = 1;
                    if (batchAbort) break;
                }
            }
            if (log != null)
            {
                log.WriteEndElement();
                log.Close();
            }
            return exitCode;
        }

        private static void run(List<string> words)
        {
            string cmd = words[0];
            if (cmd == "open")
            {
                // Only words[1] is used: the session is a local folder and any further words, such
                // as WinSCP's switches, are ignored, where WinSCP opens a remote session.
                if (!Directory.Exists(words[1])) throw new Exception("Cannot open session " + words[1]);
                root = Path.GetFullPath(words[1]);
                remoteDir = "/";
                return;
            }
            if (root == null) throw new Exception("Not connected");
            if (cmd == "cd")
            {
                string dir = remotePath(words[1]);
                if (!Directory.Exists(localPath(dir))) throw new Exception("No such folder " + dir);
                remoteDir = dir;
            }
            else if (cmd == "get")
            {
                foreach (string file in Directory.GetFiles(localPath(remoteDir), words[1]))
                {
                    File.Copy(file, Path.Combine(words[2], Path.GetFileName(file)), true);
                    logFile(Path.GetFileName(file));
                }
            }
            else if (cmd == "mv")
            {
                string from = localPath(remotePath(words[1]));
                string to = localPath(remotePath(words[2]));
                if (!File.Exists(from)) throw new Exception("No such file " + words[1]);
                if (words[2].EndsWith("/") || Directory.Exists(to)) to = Path.Combine(to, Path.GetFileName(from));
                File.Move(from, to);
                logFile(words[1]);
            }
            else if (cmd == "put")
            {
                // Ignores any target in words[2] and always copies into the current remote folder,
                // where WinSCP's put takes its second word as the remote target.
                File.Copy(words[1], Path.Combine(localPath(remoteDir), Path.GetFileName(words[1])), true);
                logFile(words[1]);
            }
            else throw new Exception("Unknown command " + cmd);
        }

        /* A remote path with a leading / starts at the site's root, else at the current folder */
        private static string remotePath(string path)
        {
            return path.StartsWith("/") ? path : remoteDir.TrimEnd('/') + "/" + path;
        }

        private static string localPath(string remote)
        {
            return Path.Combine(root, remote.TrimStart('/'));
        }

        private static void logFile(string name)
        {
            if (log == null) return;
            // Logs each transfer or move as a file element holding only a filename, where WinSCP
            // writes download, upload or mv elements that carry a result.
            log.WriteStartElement("file", ns);
            log.WriteStartElement("filename", ns);
            log.WriteAttributeString("value", name);
            log.WriteEndElement();
            log.WriteEndElement();
        }

        /* Splits a script line into words; a word in double quotes may hold spaces, and "" in it is one " */
        private static List<string> split(string line)
        {
            List<string> words = new List<string>();
            StringBuilder word = null;
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c != '"') word.Append(c);
                    else if (i + 1 < line.Length && line[i + 1] == '"') word.Append(line[++i]);
                    else quoted = false;
                }
                else if (c == '"')
                {
                    if (word == null) word = new StringBuilder();
                    quoted = true;
                }
                else if (char.IsWhiteSpace(c))
                {
                    if (word != null) words.Add(word.ToString());
                    word = null;
                }
                else
                {
                    if (word == null) word = new StringBuilder();
                    word.Append(c);
                }
            }
            if (word != null) words.Add(word.ToString());
            return words;
        }
    }
}

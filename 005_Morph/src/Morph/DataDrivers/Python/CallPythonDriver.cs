using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Morph.FSContracts;

namespace Morph.DataDrivers.Python
{
    /// <summary>
    /// Runs a Python script for the Call Python action: the interpreter starts the script in its working folder with
    /// its arguments; the input dataset, when passed, is written to the script's standard input as comma-separated
    /// text (a header line of column names, then a line per row), and what the script writes to its standard output
    /// in the same form is its result dataset (unless the output is status messages, each line handed to the status
    /// callback). The result is (the result's fields, the messages of the run: the error output of a script that
    /// succeeded, the errors of a failing script when they are captured). A failing script (exit code not 0) fails
    /// the run with its error output unless its errors are captured.
    /// </summary>
    public static class CallPythonDriver
    {
        public static async Task<(Field[], string[], string[])> RunAsync(string scriptPath, CallPythonOptions options, Field[] input, Action<string> status, CancellationToken token)
        {
            var start = new ProcessStartInfo(options.Interpreter)
            {
                WorkingDirectory = options.Cwd,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.ArgumentList.Add(scriptPath);
            foreach (string argument in SplitArguments(options.Arguments))
            {
                start.ArgumentList.Add(argument);
            }
            var output = new List<string>();
            var errors = new List<string>();
            using var process = new Process { StartInfo = start };
            process.OutputDataReceived += (_, e) =>
            {
                if (e.Data == null) return;
                if (options.StdoutIsStatus) status(e.Data);
                else lock (output) output.Add(e.Data);
            };
            process.ErrorDataReceived += (_, e) =>
            {
                if (e.Data != null) lock (errors) errors.Add(e.Data);
            };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            if (input != null)
            {
                await process.StandardInput.WriteAsync(ToText(input).AsMemory(), token).ConfigureAwait(false);
            }
            process.StandardInput.Close();
            int exitCode;
            try
            {
                exitCode = await process.WaitForProcessExitAsync(token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                process.Kill(true);
                throw;
            }
            // The readers hand over their last lines once the process is gone.
            process.WaitForExit();
            if (exitCode != 0)
            {
                string[] failure = errors.Count > 0 ? errors.ToArray() : new[] { string.Format("The Python script exited with code {0}.", exitCode) };
                if (!options.CaptureErrors)
                {
                    throw new Exception(string.Join(Environment.NewLine, failure));
                }
                return (Array.Empty<Field>(), Array.Empty<string>(), failure);
            }
            return (ParseFields(output), errors.ToArray(), Array.Empty<string>());
        }

        /// <summary>Arguments split at white space outside double quotes (which are dropped).</summary>
        internal static IEnumerable<string> SplitArguments(string arguments)
        {
            var current = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in arguments ?? string.Empty)
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any) yield return current.ToString();
                    current.Clear();
                    any = false;
                }
                else { current.Append(c); any = true; }
            }
            if (any) yield return current.ToString();
        }

        internal static string ToText(Field[] fields)
        {
            var text = new StringBuilder();
            text.Append(string.Join(",", fields.Select(f => Quote(f.Name)))).Append('\n');
            int length = fields.Length == 0 ? 0 : fields[0].Length;
            for (int row = 0; row < length; row++)
            {
                text.Append(string.Join(",", fields.Select(f => Quote(f[row].Content)))).Append('\n');
            }
            return text.ToString();
        }

        private static string Quote(string value)
            => value.IndexOfAny(new[] { ',', '"', '\n', '\r' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";

        /// <summary>The lines as a table: the first line the column names, each later line a row (a value that is a
        /// number becomes a number, an empty value nothing).</summary>
        internal static Field[] ParseFields(List<string> lines)
        {
            if (lines.Count == 0)
            {
                return Array.Empty<Field>();
            }
            string[] names = SplitLine(lines[0]);
            var columns = names.Select(name => new ColumnBuilder(name)).ToArray();
            foreach (string line in lines.Skip(1))
            {
                string[] values = SplitLine(line);
                for (int i = 0; i < columns.Length; i++)
                {
                    string value = i < values.Length ? values[i] : string.Empty;
                    columns[i].Add(value.Length == 0 ? Cell.Nothing : Cell.New(value));
                }
            }
            return columns.Select(c => c.ToField()).ToArray();
        }

        private static string[] SplitLine(string line)
        {
            var values = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"') { current.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else current.Append(c);
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { values.Add(current.ToString()); current.Clear(); }
                else current.Append(c);
            }
            values.Add(current.ToString());
            return values.ToArray();
        }
    }
}

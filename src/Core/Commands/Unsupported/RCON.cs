using System.Text;
using System.Threading;
using HarmonyLib;
using UnityEngine;

namespace UltimateServerControl.Core.Commands.Unsupported
{
    [Attributes("rcon", CommandPacketType.RCON, "Execute a console command via RCON")]
    public class RCON(object plugin) : Command(plugin)
    {
        private static StringBuilder _capturedOutput;
        private static readonly object _lock = new();

        // Static method to capture output from any source
        public static void CaptureOutput(string text)
        {
            lock (_lock)
            {
                _capturedOutput?.AppendLine(text);
            }
        }

        // Hands each line the game console writes to CaptureOutput
        [HarmonyPatch(typeof(Terminal), nameof(Terminal.AddString), typeof(string))]
        internal static class TerminalOutput
        {
            private static void Postfix(string text)
            {
                CaptureOutput(text);
            }
        }

        public override Result Execute(string[] args)
        {
            if (args.Length < 1)
                return BadCommand();

            var commandString = string.Join(" ", args);

            // Clear previous output
            lock (_lock)
            {
                _capturedOutput = new StringBuilder();
            }

            try
            {
                var terminal = Console.instance;
                terminal.TryRunCommand(commandString, false, true);

                // Wait a bit for commands that might output async
                Thread.Sleep(100);

                string result;
                lock (_lock)
                {
                    result = _capturedOutput?.ToString() ?? "No output";
                    _capturedOutput = null;
                }

                if (string.IsNullOrWhiteSpace(result)) result = "Command executed successfully (no output)";

                return Result.Successful("Command: " + commandString + "\n\nResult:\n" + result);
            }
            catch
            {
                lock (_lock)
                {
                    _capturedOutput = null;
                }

                return Result.Failed("Error executing command");
            }
        }
    }
}

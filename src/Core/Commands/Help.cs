using System.Linq;
using System.Reflection;
using System.Text;

namespace UltimateServerControl.Core.Commands
{
    [Attributes("help", CommandPacketType.Help, "Displays information about available commands")]
    public class Help(object plugin) : Command(plugin)
    {
        public override Result Execute(string[] args)
        {
            if (args.Length != 0)
                return GetDetailedHelp(args[0]);

            if (Registry == null) return Result.Failed("Registry not initialized");

            var builder = new StringBuilder();
            builder.AppendLine("Available Commands:");
            builder.AppendLine();

            foreach (var name in Registry.Names.Distinct().OrderBy(name => name))
            {
                if (!Registry.Map.TryGetValueByKey1(name, out var type)) continue;

                var attr = type.GetCustomAttribute<Attributes>();
                if (attr == null || name != attr.Name)
                    continue;

                builder.AppendLine(attr.Name + ": " + attr.Description);
                if (attr.Aliases is { Length: > 0 }) builder.AppendLine("    Aliases: " + string.Join(", ", attr.Aliases));
            }

            builder.AppendLine();
            builder.AppendLine("Use 'help <command>' for more information on a specific command.");

            return Result.Successful(builder.ToString());
        }

        private Result GetDetailedHelp(string commandName)
        {
            if (Registry == null || !Registry.Map.TryGetValueByKey1(commandName, out var type)) return BadCommand();

            var attr = type.GetCustomAttribute<Attributes>();
            if (attr == null) return Result.Failed("No help available for command: " + commandName);

            var builder = new StringBuilder();
            builder.AppendLine("Command: " + attr.Name);
            builder.AppendLine("Description: " + attr.Description);

            if (attr.Aliases is { Length: > 0 }) builder.AppendLine("Aliases: " + string.Join(", ", attr.Aliases));

            builder.AppendLine();
            builder.AppendLine("Usage:");
            builder.AppendLine("  " + attr.Name + " [parameters]");

            return Result.Successful(builder.ToString());
        }
    }
}

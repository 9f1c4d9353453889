using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UltimateServerControl.Core.Commands.Player;
using UltimateServerControl.Core.Commands.Unsupported;
using UltimateServerControl.Utilities;
using UltimateServerControl.Webhooks;

namespace UltimateServerControl.Core.Commands
{
    public class Registry
    {
        internal readonly BiDictionary<string, CommandPacketType, Type> Map = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<Type, Command> _instances = new();
        private readonly object _plugin;

        public Registry(object plugin)
        {
            _plugin = plugin;
            RegisterCommands();
        }

        private void RegisterCommands()
        {
            Assembly.GetExecutingAssembly()
                .GetTypes()
                .Where(t => !t.IsAbstract && typeof(Command).IsAssignableFrom(t))
                .ForEach(type =>
                {
                    try
                    {
                        var attr = type.GetCustomAttribute<Attributes>();
                        var name = attr?.Name ?? type.Name.Replace(nameof(Command), string.Empty);
                        var id = attr?.Id ?? CommandPacketType.None;

                        var instance = (Command)Activator.CreateInstance(type, _plugin);
                        instance!.Registry = this;
                        _instances[type] = instance;

                        if (id != CommandPacketType.None)
                        {
                            Map.Add(name, id, type);

                            // Register aliases too
                            attr?.Aliases?.ForEach(alias => Map.Add(alias, id, type));
                        }
                    }
                    catch (Exception ex)
                    {
                        UltimateServerControlPlugin.UltimateServerControlLogger.LogError(
                            $"Failed to register command {type.Name}: {ex.Message}");
                    }
                });
        }

        public Result Run(string name, string[] args)
        {
            if (string.IsNullOrWhiteSpace(name))
                return Result.Failed("Command name cannot be null or empty");

            if (int.TryParse(name, out var numericId))
                return Run((CommandPacketType)numericId, args);

            return Map.TryGetValueByKey1(name, out var type) ? RunType(type, args) : Result.Failed("Unknown command: " + name);
        }

        public Result Run(CommandPacketType id, string[] args)
        {
            return Map.TryGetValueByKey2(id, out var type) ? RunType(type, args) : Result.Failed($"Unknown command ID: {id}");
        }

        private Result RunType(Type type, string[] args)
        {
            try
            {
                if (_instances.TryGetValue(type, out var cmd))
                    return cmd.Execute(args);

                // lazy create if missing
                var created = (Command)Activator.CreateInstance(type, _plugin);
                created!.Registry = this;
                _instances[type] = created;
                return created.Execute(args);
            }
            catch (Exception ex)
            {
                UltimateServerControlPlugin.UltimateServerControlLogger.LogError($"{type.Name} threw: {ex.Message}");
                return Result.Failed("Error executing " + type.Name + ": " + ex.Message);
            }
        }

        public IEnumerable<string> Names => Map.Keys1;
    }
}

using System;

namespace UltimateServerControl.Core.Commands
{
    [AttributeUsage(AttributeTargets.Class)]
    public class Attributes(string name, CommandPacketType id, string description, params string[] aliases) : Attribute
    {
        public string Name { get; } = name;
        public CommandPacketType Id { get; } = id;
        public string Description { get; } = description;
        public string[] Aliases { get; } = aliases;
    }
}

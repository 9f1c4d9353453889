using System;
using UnityEngine;

namespace UltimateServerControl.Core.Commands
{
    public abstract class Command(object plugin)
    {
        public Registry? Registry { get; set; }

        public abstract Result Execute(string[] args);

        protected Result BadCommand()
        {
            return Result.Failed("Bad command: wrong or missing arguments");
        }

        protected Result PlayerNotFound(string name)
        {
            return Result.Failed("Player not found: " + name);
        }

        protected ZNetPeer? GetPlayerByName(string name)
        {
            return ZNet.instance.m_peers.Find(peer => string.Equals(peer.m_playerName, name, StringComparison.OrdinalIgnoreCase));
        }

        protected ZDO? CreateZdoFromPrefab(string prefab, Vector3 position, long owner = 0L)
        {
            if (!ZNetScene.instance.GetPrefab(prefab)) return null;

            var zdo = ZDOMan.instance.CreateNewZDO(position, prefab.GetStableHashCode());
            if (owner != 0L) zdo.SetOwner(owner);
            return zdo;
        }
    }
}

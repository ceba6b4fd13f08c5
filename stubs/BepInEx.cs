// Stand-in for BepInEx, the loader: the plug-in base class with its logger, and the attributes
// that name a plug-in and its dependencies.
using System;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string dependencyGUID)
        {
        }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        private ManualLogSource m_logger;

        protected ManualLogSource Logger =>
            m_logger ?? (m_logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name));
    }

    /// <summary>Writes each line to the console with its level and the plug-in's name.</summary>
    public class ManualLogSource
    {
        private readonly string m_sourceName;

        public ManualLogSource(string sourceName)
        {
            m_sourceName = sourceName;
        }

        public void LogInfo(object data) => Console.WriteLine("[Info   :" + m_sourceName + "] " + data);
        public void LogError(object data) => Console.WriteLine("[Error  :" + m_sourceName + "] " + data);
    }
}

using System;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Each test gets a fresh engine and a temporary persistentDataPath; the engine is static.
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        protected TestBase()
        {
            Host.Reset("TestScene");
            Localization.Init("cn");
        }

        public virtual void Dispose()
        {
        }

        protected static T Get<T>(object target, string field)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return (T)f.GetValue(target);
                PropertyInfo p = t.GetProperty(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (p != null) return (T)p.GetValue(target);
            }
            throw new MissingMemberException(target.GetType().Name, field);
        }

        protected static T Add<T>(string name, params Type[] extra) where T : Component
        {
            return new GameObject(name, extra).AddComponent<T>();
        }
    }
}

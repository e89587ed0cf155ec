using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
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

        protected static string Scene => SceneManager.GetActiveScene().name;

        // Sets serialized fields given as name, value pairs, as a scene file does.
        protected static void Set(object target, params object[] fields)
        {
            for (int i = 0; i < fields.Length; i += 2) Host.Set(target, (string)fields[i], fields[i + 1]);
        }

        // A UI element (an object with a RectTransform), under parent when one is given.
        protected static T Ui<T>(string name, Component parent = null) where T : Component
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent.transform, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        // A player's click: only an active, interactable button takes it.
        protected static void Click(Button button) => Assert.True(button.ClickInternal());

        // A button: its Image, and its label in a "Text" child.
        protected static Button Btn(string name, Component parent = null)
        {
            Button b = Ui<Image>(name, parent).gameObject.AddComponent<Button>();
            Ui<TextMeshProUGUI>("Text", b);
            return b;
        }

        // The settings object carried over from the title scene (inactive, as its own setup is the
        // title's), with the key bindings its first start saved.
        protected static void CarriedSettings(string pickUp, string openDoor, string attack)
        {
            PlayerPrefs.SetString("PickUp_Key", pickUp);
            PlayerPrefs.SetString("OpenDoor_Key", openDoor);
            PlayerPrefs.SetString("Attack_Key", attack);
            GameObject settings = new GameObject("SettingsManager");
            settings.SetActive(false);
            SettingsManager.instance = settings.AddComponent<SettingsManager>();
        }
    }
}

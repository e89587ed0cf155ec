// Stand-in for Unity's Instantiate: clones an object tree, references inside the tree pointing at the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Copies the whole tree first, then fills the copied components' fields in a second pass once
    /// every copy is in the map. Only after that does it register the new objects and wake them.
    /// </summary>
    internal static class Cloning
    {
        internal static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceRoot == null)
            {
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<GameObject> created = new List<GameObject>();
            GameObject root = CopyTree(sourceRoot, map, created);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            }
            root.name = sourceRoot.name + "(Clone)";
            root.sceneName = Engine.ActiveSceneName;
            if (parent != null)
            {
                root.transform.parentInternal = parent;
                parent.children.Add(root.transform);
            }
            if (placed)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            Engine.objects.AddRange(created);
            Engine.ActiveChanged(root, false);
            return map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, List<GameObject> created)
        {
            Transform t = (Transform)source.transform.ShallowCopy();
            t.parentInternal = null;
            t.children = new List<Transform>();
            t.destroyed = false;
            GameObject go = new GameObject(source.name, t);
            go.activeSelfInternal = source.activeSelfInternal;
            go.tag = source.tag;
            go.layer = source.layer;
            map[source] = go;
            map[source.transform] = t;
            created.Add(go);
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = IsStandIn(c.GetType()) ? (Component)c.ShallowCopy() : (Component)Activator.CreateInstance(c.GetType(), true);
                copy.destroyed = false;
                copy.gameObjectInternal = go;
                if (copy is Behaviour b)
                {
                    b.enabledInternal = ((Behaviour)c).enabledInternal;
                    b.awoken = b.live = b.started = false;
                }
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                if (child.destroyed) continue;
                GameObject childCopy = CopyTree(child.gameObject, map, created);
                childCopy.transform.parentInternal = t;
                t.children.Add(childCopy.transform);
            }
            return go;
        }

        private static bool IsStandIn(Type t)
        {
            return t.Assembly == typeof(Cloning).Assembly;
        }

        // The stand-in's own components copy all their state; a script copies its serialized fields, as Unity does.
        private static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
        {
            bool standIn = IsStandIn(source.GetType());
            Type stop = source is Behaviour ? typeof(Behaviour) : typeof(Component);
            foreach (FieldInfo f in Engine.Fields(source.GetType(), stop))
            {
                if (f.IsStatic || (!standIn && !Engine.IsSerialized(f))) continue;
                f.SetValue(target, Remap(f.GetValue(source), map));
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Events.UnityEventBase evt) return evt.CloneInternal();
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) copy.Add(Remap(item, map));
                return copy;
            }
            // A plain serializable class instance in a field is returned as it is, so the original
            // and the clone share one instance, unlike Unity, which copies it.
            return value;
        }
    }
}

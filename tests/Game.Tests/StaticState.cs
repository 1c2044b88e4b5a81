/*
 * Snapshots the static fields of the Game, host and Servers assemblies once per test process and
 * resets them after each run of the game. SaveOnce records each field's value together with a
 * shallow copy of any collection it holds. Restore writes the saved reference back where the field
 * can be written, then refills the collection in place through PutItems, so objects still holding
 * that collection see its first items again. SaveOnce must run before the first run changes
 * anything, because Restore does nothing until a snapshot exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Game.Tests
{
    /// <summary>
    /// Each run of the game is a new process on a device; the tests share one. This keeps the static
    /// fields of the game, the stand-ins and the host as they were before the first run, and puts them
    /// back after each run (collections get their first items back), so no run sees another's state.
    /// </summary>
    static class StaticState
    {
        class Saved
        {
            public FieldInfo Field;
            public object Value;
            public object Items;
        }

        /// <summary>
        /// Stays null until SaveOnce runs, and its being non-null is what limits the snapshot to a
        /// single pass.
        /// </summary>
        static List<Saved> saved;

        public static void SaveOnce()
        {
            if (saved != null)
            {
                return;
            }
            saved = new List<Saved>();
            foreach (string name in new[] { "Game", "host", "Servers" })
            {
                Assembly assembly = Assembly.Load(name);
                foreach (Type type in assembly.GetTypes())
                {
                    // Static fields of open generic types can't be read without type arguments, so
                    // those types are skipped along with compiler-generated types.
                    if (type.ContainsGenericParameters || type.IsDefined(typeof(CompilerGeneratedAttribute), false))
                    {
                        continue;
                    }
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Constants can't change, so they are skipped; compiler-generated fields
                        // are kept only when their type derives from Delegate.
                        if (field.IsLiteral || field.IsDefined(typeof(CompilerGeneratedAttribute), false) && !field.FieldType.IsSubclassOf(typeof(Delegate)))
                        {
                            continue;
                        }
                        object value;
                        try
                        {
                            // A field whose read throws, for instance because its type's static
                            // initializer fails, is left out of the snapshot.
                            value = field.GetValue(null);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        saved.Add(new Saved { Field = field, Value = value, Items = CopyItems(value) });
                    }
                }
            }
        }

        public static void Restore()
        {
            foreach (Saved s in saved ?? new List<Saved>())
            {
                // Failures are swallowed per field so that one failing field does not stop the
                // rest from being restored.
                try
                {
                    // Read-only fields are never reassigned, only refilled below; the reference
                    // check skips the write when the field still holds the saved object.
                    if (!s.Field.IsInitOnly && !ReferenceEquals(s.Field.GetValue(null), s.Value))
                    {
                        s.Field.SetValue(null, s.Value);
                    }
                    PutItems(s.Value, s.Items);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Copies are shallow: items are kept by reference, so changes made inside an item during a
        /// run remain. The checks run in the same order as in PutItems, which casts the copy back
        /// to the shape made here, and arrays come first because they also implement IList.
        /// </summary>
        static object CopyItems(object value)
        {
            if (value is Array array)
            {
                return array.Clone();
            }
            if (value is IDictionary dictionary)
            {
                List<DictionaryEntry> entries = new List<DictionaryEntry>();
                for (IDictionaryEnumerator e = dictionary.GetEnumerator(); e.MoveNext();)
                {
                    entries.Add(e.Entry);
                }
                return entries;
            }
            if (value is IList list)
            {
                return list.Cast<object>().ToList();
            }
            // Other sequences count only if they have a Clear method, which PutItems needs to
            // empty them, and strings are excluded.
            if (value is IEnumerable sequence && !(value is string) && value.GetType().GetMethod("Clear") != null)
            {
                return sequence.Cast<object>().ToList();
            }
            return null;
        }

        static void PutItems(object value, object items)
        {
            if (value is Array array)
            {
                // The field still holds the same array, so its length equals the snapshot's and
                // every slot is written back; if one slot of three changed, all three are reset.
                Array.Copy((Array)items, array, array.Length);
            }
            else if (value is IDictionary dictionary && !dictionary.IsReadOnly)
            {
                dictionary.Clear();
                foreach (DictionaryEntry e in (List<DictionaryEntry>)items)
                {
                    dictionary[e.Key] = e.Value;
                }
            }
            else if (value is IList list && !list.IsReadOnly && !list.IsFixedSize)
            {
                // Read-only and fixed-size lists are left as they are, since Clear and Add would
                // throw on them.
                list.Clear();
                foreach (object item in (List<object>)items)
                {
                    list.Add(item);
                }
            }
            else if (items is List<object> others)
            {
                // Sets and queues: emptied, then given their first items back.
                value.GetType().GetMethod("Clear").Invoke(value, null);
                // The first method found among Add, Enqueue and Push is used; a queue's saved
                // items are in front-first order, so enqueuing them in that order rebuilds it.
                MethodInfo add = value.GetType().GetMethod("Add") ?? value.GetType().GetMethod("Enqueue") ?? value.GetType().GetMethod("Push");
                foreach (object item in others)
                {
                    add.Invoke(value, new[] { item });
                }
            }
        }
    }
}

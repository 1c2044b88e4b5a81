/*
 * Extension methods for null checks that also honour Equals overrides reporting equality with
 * null, deep cloning by binary serialization, and small combinators that chain work over nullable
 * values or references, running a function only when a value is present. Most of these helpers
 * route their null test through IsNull.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace TaldaRio.Extensions
{
    /// <summary>
    /// A class that adds extensions to object classes.
    /// </summary>
    public static class ClassExt {
        public static bool IsNull(this object o) {
            // The Equals call also catches objects whose Equals override reports equality with
            // null, not just null references.
            return o == null || o.Equals(null);
        }

        /// <summary>
        /// Deep clone an object.
        /// </summary>
        /// <see cref="http://stackoverflow.com/questions/78536/cloning-objects-in-c-sharp"/>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T DeepClone<T>(this T obj) where T : class {
            // Serializes into memory and reads back a new graph, so every type reachable from obj
            // must be serializable or Serialize throws.
            using (var ms = new MemoryStream()) {
                var formatter = new BinaryFormatter();
                formatter.Serialize(ms, obj);
                // The stream is rewound before deserializing, which reads from the current
                // position.
                ms.Position = 0;
        
                return (T)formatter.Deserialize(ms);
            }
        }
        /// <summary>
        /// Return true if object equals default value.
        /// </summary>
        public static bool EqualsDefaultValue<T>(this T obj) {
            return EqualityComparer<T>.Default.Equals(obj, default(T));
        }
        
        /// <summary>
        /// Throw an exception if it's null.
        /// </summary>
        public static T ThrowIfNull<T>(this T data, string name) where T : class {
            if (data.IsNull()) {
                throw new ArgumentNullException(name);
            }
            return data;
        }
        /// <summary>
        /// Same as ThrowIfNull(string name) with an empty name.
        /// </summary>
        public static T ThrowIfNull<T>(this T data) where T : class {
            if (data.IsNull()) {
                throw new ArgumentNullException();
            }
            return data;
        }

        /// <summary>
        /// Monadic nullability.
        /// </summary>
        public static Nullable<T> Box<T>(this T self) where T : struct {
            return new Nullable<T>(self);
        }
        public static void Match<T>(this Nullable<T> data, Action ifNull, Action<T> notNull) where T : struct {
            if (!data.HasValue) {
                ifNull();
            }
            else {
                notNull(data.Value);
            }
        }
        public static void Match<T>(this T data, Action ifNull, Action<T> notNull) where T : class {
            if (data.IsNull()) {
                ifNull();
            }
            else {
                notNull(data);
            }
        }
        public static void Match<T>(this T data, Action<T> notNull, Action ifNull) where T : class {
            // Forwards with the two actions swapped, so callers may pass the handlers in either
            // order.
            Match(data, ifNull, notNull);
        }
        
        public static R NullChain<T,R>(this T data, Func<T,R> func) where T : class where R : class {
            // Returns null without calling func when data is null by IsNull.
            return (data.IsNull()) ? null : func(data);
        }

        public static Nullable<R> Then<T,R>(this Nullable<T> data, Func<T, Nullable<R>> func) where T : struct where R : struct {
            // Flattens: func already returns a nullable, so an absent value short-circuits and a
            // present one yields func's result unwrapped.
            return (!data.HasValue) ? default(Nullable<R>) : func(data.Value);
        }
        public static R Then<T,R>(this Nullable<T> data, Func<T,R> func) where T : struct where R : class {
            return (!data.HasValue) ? default(R) : func(data.Value);
        }

        public static Nullable<R> Map<T,R>(this Nullable<T> data, Func<T,R> func) where T : struct where R : struct {
            Nullable<R> ret = default(Nullable<R>);
            // Wraps func's plain result; an absent input gives an empty nullable and func is not
            // called.
            return (!data.HasValue) ? ret : new Nullable<R>(func(data.Value));
        }
        public static Nullable<R> Map<T,R>(this T data, Func<T,R> func) where T : class where R : struct {
            Nullable<R> ret = default(Nullable<R>);
            return (!data.IsNull()) ? new Nullable<R>(func(data)) : ret;
        }
        /// <summary>
        /// Runs func for its side effect only when data is not null, and returns the same object so
        /// calls can be chained.
        /// </summary>
        public static T Map<T>(this T data, Action<T> func) where T : class {
            if (!data.IsNull()) {
                func(data);
            }
            return data;
        }
    }
}

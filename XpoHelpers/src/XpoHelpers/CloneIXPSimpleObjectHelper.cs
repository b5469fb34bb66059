using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;

namespace XpoHelpers
{
    /// <summary>
    /// Copies persistent objects member by member from a source session into a target session
    /// (the same session to duplicate an object). Objects cloned by one helper are remembered, so a
    /// reference to an object already cloned points at its clone.
    /// </summary>
    public class CloneIXPSimpleObjectHelper
    {
        private readonly Session sourceSession;
        private readonly Session targetSession;
        private readonly bool copyKeys;
        private readonly bool copyReferences;
        private readonly bool cloneAggregatedCollections;
        private readonly bool cloneAggregatedReferences;
        private readonly Dictionary<object, object> clones = new Dictionary<object, object>(new ReferenceComparer());

        /// <param name="copyKeys">Copy the key too (cloning into another store); otherwise the clone gets its own.</param>
        /// <param name="copyReferences">Copy the members that reference other objects.</param>
        /// <param name="cloneAggregatedCollections">Clone the objects of aggregated collections into the clone's collections.</param>
        /// <param name="cloneAggregatedReferences">Clone an object referenced by an aggregated member instead of sharing it.</param>
        public CloneIXPSimpleObjectHelper(Session sourceSession, Session targetSession, bool copyKeys, bool copyReferences,
            bool cloneAggregatedCollections, bool cloneAggregatedReferences)
        {
            this.sourceSession = sourceSession;
            this.targetSession = targetSession;
            this.copyKeys = copyKeys;
            this.copyReferences = copyReferences;
            this.cloneAggregatedCollections = cloneAggregatedCollections;
            this.cloneAggregatedReferences = cloneAggregatedReferences;
        }

        /// <summary>
        /// Copies <paramref name="source"/> into <paramref name="target"/>, or into a new object of the
        /// target session when target is null. With <paramref name="synchronize"/> the object of the
        /// same key in the target session is updated instead of a new one being made.
        /// </summary>
        public T Clone<T>(T source, bool synchronize, T target) where T : class, IXPSimpleObject
        {
            return (T)CloneObject(source, synchronize, target);
        }

        private object CloneObject(IXPSimpleObject source, bool synchronize, IXPSimpleObject target)
        {
            if (source == null)
                return null;
            object done;
            if (target == null && clones.TryGetValue(source, out done))
                return done;
            XPClassInfo classInfo = targetSession.GetClassInfo(source.GetType());
            if (target == null && synchronize)
                target = (IXPSimpleObject)targetSession.GetObjectByKey(classInfo, classInfo.KeyProperty.GetValue(source));
            if (target == null)
                target = (IXPSimpleObject)Activator.CreateInstance(source.GetType(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new object[] { targetSession }, null);
            clones[source] = target;

            foreach (XPMemberInfo member in classInfo.PersistentProperties)
            {
                if (member.IsKey && !copyKeys)
                    continue;
                object value = member.GetValue(source);
                if (member.IsReference)
                {
                    if (!copyReferences)
                        continue;
                    value = CloneReference(member, value as IXPSimpleObject, synchronize);
                }
                member.SetValue(target, value);
            }

            if (cloneAggregatedCollections)
            {
                foreach (XPMemberInfo member in classInfo.Members.Where(m => m.IsAssociationList && m.IsAggregated))
                {
                    object targetItems = member.GetValue(target);
                    MethodInfo add = member.MemberType.GetMethod("Add");
                    foreach (IXPSimpleObject item in ((IEnumerable)member.GetValue(source)).Cast<IXPSimpleObject>().ToList())
                        add.Invoke(targetItems, new[] { CloneObject(item, synchronize, null) });
                }
            }
            return target;
        }

        private object CloneReference(XPMemberInfo member, IXPSimpleObject referenced, bool synchronize)
        {
            if (referenced == null)
                return null;
            object clone;
            if (clones.TryGetValue(referenced, out clone))
                return clone;
            if (member.IsAggregated && cloneAggregatedReferences)
                return CloneObject(referenced, synchronize, null);
            if (sourceSession == targetSession)
                return referenced;
            XPClassInfo classInfo = targetSession.GetClassInfo(referenced.GetType());
            return targetSession.GetObjectByKey(classInfo, classInfo.KeyProperty.GetValue(referenced));
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }
}

// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using System;
using System.Collections.Generic;
using TaleWorlds.SaveSystem;

namespace TaleWorlds.CampaignSystem
{
    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();

        public abstract void SyncData(IDataStore dataStore);

        /// <summary>The type definer of a campaign module's saved classes.</summary>
        public abstract class SaveableCampaignBehaviorTypeDefiner : SaveableTypeDefiner
        {
            protected SaveableCampaignBehaviorTypeDefiner(int saveBaseId)
                : base(saveBaseId)
            {
            }
        }
    }

    public interface IDataStore
    {
        bool IsSaving { get; }

        bool IsLoading { get; }

        bool SyncData<T>(string key, ref T data);
    }

    /// <summary>A campaign event: listeners by owner, called in the order they were added.</summary>
    public abstract class MbEventBase<TAction> where TAction : Delegate
    {
        private readonly List<KeyValuePair<object, TAction>> _listeners = new List<KeyValuePair<object, TAction>>();

        public void AddNonSerializedListener(object owner, TAction action) => _listeners.Add(new KeyValuePair<object, TAction>(owner, action));

        public void ClearListeners(object owner) => _listeners.RemoveAll(l => l.Key == owner);

        public void ClearAll() => _listeners.Clear();

        protected void ForEach(Action<TAction> call)
        {
            foreach (KeyValuePair<object, TAction> listener in _listeners.ToArray())
            {
                call(listener.Value);
            }
        }
    }

    public class MbEvent : MbEventBase<Action>
    {
        public void Invoke() => ForEach(a => a());
    }

    public class MbEvent<T> : MbEventBase<Action<T>>
    {
        public void Invoke(T t) => ForEach(a => a(t));
    }

    public class MbEvent<T1, T2> : MbEventBase<Action<T1, T2>>
    {
        public void Invoke(T1 t1, T2 t2) => ForEach(a => a(t1, t2));
    }

    public class MbEvent<T1, T2, T3> : MbEventBase<Action<T1, T2, T3>>
    {
        public void Invoke(T1 t1, T2 t2, T3 t3) => ForEach(a => a(t1, t2, t3));
    }

    public class MbEvent<T1, T2, T3, T4> : MbEventBase<Action<T1, T2, T3, T4>>
    {
        public void Invoke(T1 t1, T2 t2, T3 t3, T4 t4) => ForEach(a => a(t1, t2, t3, t4));
    }

    public class MbEvent<T1, T2, T3, T4, T5> : MbEventBase<Action<T1, T2, T3, T4, T5>>
    {
        public void Invoke(T1 t1, T2 t2, T3 t3, T4 t4, T5 t5) => ForEach(a => a(t1, t2, t3, t4, t5));
    }
}

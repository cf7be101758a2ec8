/*
 * Saves and restores view model state as a tree of ExpandoObjects. Each node stores its Name and
 * ReferenceId, and each registered child stores its own state under a key equal to that child's
 * Name. A child takes part only if it was added with RegisterState before GetState or SetState
 * runs.
 */
#region

using Client.Global.Extensions;
using Client.UI.Interfaces;

using System.Collections.Generic;
using System.Dynamic;

#endregion

namespace Client.UI.ViewModels
{
    public class StateAwareViewModel: IStateInfoHolder, IManageState
    {
        #region Instance(s)

        /// <summary>
        /// Nulls are allowed here and skipped by GetState and SetState, and nothing removes
        /// duplicates.
        /// </summary>
        public List<IStateInfoHolder> ChildList = new List<IStateInfoHolder>();

        #endregion

        #region Properties

        /// <summary>
        ///     Name by which its state will be persisted
        /// </summary>
        public string Name { get; set; }

        public string ReferenceId { get; set; }
        #endregion

        #region Method(s)

        /// <summary>
        ///     Method to persist current state of ViewModel and its child ViewModels
        /// </summary>
        /// <returns></returns>
        public virtual ExpandoObject GetState()
        {
            var state = new ExpandoObject();
            state.AddOrUpdate(nameof(Name), Name);
            state.AddOrUpdate(nameof(ReferenceId), ReferenceId);
            foreach (var childHolder in ChildList)
            {
                if (childHolder == null)
                    continue;
                var manageState = childHolder;
                var childState = manageState.GetState();
                var childKey = manageState.Name;
                // Two children with the same Name map to one key. Example: a parent named Main
                // with a child named Grid yields {Name: Main, ReferenceId: …, Grid: {Name: Grid,
                // …}}.
                state.AddOrUpdate(childKey, childState);
            }
            return state;
        }

        /// <summary>
        ///     Method to restore state of ViewModel and its child ViewModels
        /// </summary>
        /// <param name="state">Serialized representation of state</param>
        public virtual void SetState(ExpandoObject state)
        {
            Name = state.GetValueOrDefault(nameof(Name), "");
            ReferenceId = state.GetValueOrDefault<string>(nameof(ReferenceId),"");
            foreach (var childHolder in ChildList)
            {
                if (childHolder == null)
                    continue;
                var manageState = childHolder;
                // The key comes from the child's current Name, read before the child restores its
                // own. A child must therefore already carry the Name it was saved under, and
                // children without a matching entry keep their present state.
                var childKey = manageState.Name;
                var childState = state.GetValueOrDefault(childKey, (ExpandoObject) null);
                if (childState != null)
                    manageState.SetState(childState);
            }
        }

        public virtual void RegisterState(IStateInfoHolder child)
        {
            ChildList.Add(child);
        }

        #endregion
    }
}

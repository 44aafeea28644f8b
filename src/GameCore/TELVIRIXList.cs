/*
 * An observable collection that, after raising its normal CollectionChanged notification, clears
 * all UI up-to-date flags and fires onChanged, so every change to the list marks all UI consumers
 * stale.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GameCore
{
    public class TELVIRIXList<T> : ObservableCollection<T>, IUIValue
    {
        public Dictionary<object, bool> uiUpToDateDict { get; set; }

        public readonly TELVIRIXEvent onChanged = new TELVIRIXEvent();

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            this.ClearUIUpToDate();
            onChanged.Invoke();
        }
    }
}

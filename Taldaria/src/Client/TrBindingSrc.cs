using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

namespace Taldaria.Client
{
    /// <summary>
    /// A BindingSource whose edit and remove rights the forms switch on only while an editor is
    /// open; ReadOnly tells the grids bound to it not to take typing.
    /// </summary>
    public class TrBindingSrc : BindingSource
    {
        public bool _allowRemove;
        public bool _allowEdit;

        public TrBindingSrc(object dataSource, string dataMember) : base(dataSource, dataMember)
        {
            ReadOnly = true;
        }

        public bool ReadOnly { get; set; }

        public override bool AllowRemove
        {
            get { return _allowRemove; }
        }

        public override bool AllowEdit
        {
            get { return _allowEdit; }
        }

        /// <summary>
        /// Adding a row is not editing one: Mono's BindingSource refuses AddNew while AllowEdit is
        /// false, so the right is lent for the call. Mono also leaves Position where it was (so
        /// EndEdit would not commit the new row): the new item is made the current one.
        /// </summary>
        public override object AddNew()
        {
            bool allowEdit = _allowEdit;
            _allowEdit = true;
            object item;
            try
            {
                item = base.AddNew();
            }
            finally
            {
                _allowEdit = allowEdit;
            }
            DataRowView view = item as DataRowView;
            for (int i = Count - 1; i >= 0; i--)
            {
                DataRowView v = this[i] as DataRowView;
                if (this[i] == item || view != null && v != null && v.Row == view.Row)
                {
                    Position = i;
                    break;
                }
            }
            return item;
        }

        private int _lastCount = -1;

        /// <summary>
        /// Mono's DataView raises ItemAdded twice for one AddNew (once when added, once when the
        /// new row is committed) and Mono's DataGridView adds a grid row for each: the second one
        /// (the count did not grow) is passed on as ItemChanged.
        /// </summary>
        protected override void OnListChanged(ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemAdded && Count == _lastCount)
                e = new ListChangedEventArgs(ListChangedType.ItemChanged, e.NewIndex);
            _lastCount = Count;
            base.OnListChanged(e);
        }
    }
}

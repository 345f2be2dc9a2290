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
    }
}

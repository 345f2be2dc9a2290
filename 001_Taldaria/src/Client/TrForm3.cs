using System.Collections.Generic;

namespace Taldaria.Client
{
    // SKELETON: to be written (issue 5).
    public class TrForm3 : TrForm2
    {
        public Dictionary<string, TrGridChild> _childGrids = new Dictionary<string, TrGridChild>();
    }
}

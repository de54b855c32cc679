// Stand-in for the host program's database context: it holds the host's stored scripts by name.
using System.Collections.Generic;

namespace SlabsmithAPI
{
    public class SlabsmithDBDataContext
    {
        public Dictionary<string, string> Scripts { get; } = new Dictionary<string, string>();
    }
}

// Stand-in for the office suite's shared object model (not the vendor's library): the host's
// list of loaded add-ins, written from the add-in's own calls.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public class COMAddIn
    {
        internal COMAddIn(string description, string creator)
        {
            Description = description;
            Creator = creator;
        }

        public string Description { get; }

        public string Creator { get; }
    }

    public class COMAddIns : IEnumerable
    {
        private readonly List<COMAddIn> list;

        internal COMAddIns(List<COMAddIn> list)
        {
            this.list = list;
        }

        public int Count
        {
            get { return list.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }
}

/*
 * Bundles a list of proxies, stored by reference, under a group index, with an optional list of
 * other groups and a visited flag.
 */
using System.Collections.Generic;
using MyGeometry;

namespace FunctionalSubstructure
{
    public class ProxyGroup
    {
        public List<ProxyGroup> reps = null;
        public int groupindex = -1;
        public List<PolyProxy> proxies=null;
        public bool visited = false;

        public ProxyGroup(List<PolyProxy> pxs, int id)
        {
            groupindex = id;
            proxies = pxs;
        }
    }
}

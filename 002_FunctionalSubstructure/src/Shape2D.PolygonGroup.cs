/*
 * Pairs a list of polygons, stored by reference, with a group index and a relation style that
 * starts as NONE.
 */
using System.Collections.Generic;
using MyGeometry;

namespace FunctionalSubstructure
{
    public class PolygonGroup
    {
        public MutualRelation groupstyle = MutualRelation.NONE;
        public List<Polygon> polygons = null;
        public bool visited = false;
        public int index = -1;

        public PolygonGroup(List<Polygon> polys, int id)
        {
            polygons = polys;
            index = id;
        }
    }
}

using System.Collections.Generic;
using FunctionalSubstructure;

namespace IsolineSegmentation
{
    /// <summary>
    /// The members of the view that only the functional substructure part uses: its shape data,
    /// the component parts shown, and the shapes synthesized from them.
    /// </summary>
    public partial class MeshView
    {
        public static List<ComponentGraph> spatialgraphs = new List<ComponentGraph>();

        public List<List<CuboidMeshComponent>> synthesizedCuboidMeshComponents = new List<List<CuboidMeshComponent>>();

        public void LoadComponentGraph2Mesh(ComponentGraph graph)
        {
        }

        public void Clear()
        {
        }

        public void DividMeshIntoCompnents()
        {
        }

        public void GroupComponents()
        {
        }

        public void TripletsGraphReshuffle(ComponentGraph idl, List<ComponentGraph> anchors)
        {
        }

        public void PrevModel()
        {
        }

        public void NextModel()
        {
        }

        public static MyGeometry.Vector3d[] GetBoundingBoxCenterAndScale(List<CuboidMeshComponent> components)
        {
            return null;
        }
    }
}

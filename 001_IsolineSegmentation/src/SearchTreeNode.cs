/*
 * One node of the elector search. Index1 and Index2 are the matched feature indices in the two
 * sets, PairIndex is the candidate pair's position from which later extensions scan, and Parent
 * links toward a parentless level-one node, so following parents recovers the node's whole match
 * set.
 */
using System;
using MyGeometry;

namespace IsolineSegmentation
{
    public class SearchTreeNode
    {
        public int Index1;
        public int Index2;
        public int PairIndex;
        public byte Type;
        public SearchTreeNode Parent = null;
        public bool CorrectMatch = false;

        public Matrix3d UUT;
        public Matrix3d VUT;
        public Matrix3d VVT;
        public Matrix3d UVT;

        public double PathLengthScale;
        public double TransformationError;
      
        /// <summary>
        /// Sets Type to 1; the second constructor takes the type from the caller.
        /// </summary>
        public SearchTreeNode(int index1,int index2,int pairIndex,SearchTreeNode parent)
        {
            Index1 = index1;
            Index2 = index2;
            PairIndex = pairIndex;
            Parent = parent;
            Type = 1;// Valid node

            UUT = new Matrix3d();
            VUT = new Matrix3d();
            VVT = new Matrix3d();
            UVT = new Matrix3d();
        }

        public SearchTreeNode(int index1, int index2, int pairIndex, SearchTreeNode parent,byte type)
        {
            Index1 = index1;
            Index2 = index2;
            PairIndex = pairIndex;
            Parent = parent;
            Type = type;

            UUT = new Matrix3d();
            VUT = new Matrix3d();
            VVT = new Matrix3d();
            UVT = new Matrix3d();
        }
    }
}

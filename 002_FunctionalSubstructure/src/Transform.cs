/*
 * Pairs a 4x4 matrix with the TransformStyle that labels it.
 */
namespace FunctionalSubstructure{
    public struct Transform {
        public MyGeometry.Matrix4d T;
        public TransformStyle style;
        public Transform(MyGeometry.Matrix4d t, TransformStyle s) {
            T = t;
            style = s;
        }
    }
}

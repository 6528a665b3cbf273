namespace FunctionalSubstructure
{
    /// <summary>What a component does for the shape: supports it, rests on it, or touches it.</summary>
    public enum Functionality { none, supportive, anti_supportive, contacting }

    /// <summary>How two components of a graph relate.</summary>
    public enum ComponentEdgeType { Contact, Symmetry, Upon, Underneath }

    public enum ComponentType { Meta }

    public enum ProxyType { BOX, QUAD, POLY }

    public enum ShapeType2D { NONE, QUAD, POLYGON }

    public enum MutualRelation { NONE }

    public enum TransformStyle { Translation, Rotation }
}

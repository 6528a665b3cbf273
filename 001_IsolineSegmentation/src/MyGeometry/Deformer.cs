namespace MyGeometry
{
    /// <summary>
    /// Base of the mesh deformers; a property grid shows one through DeformerConverter, which
    /// takes its text from ToString.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(DeformerConverter))]
    public abstract class Deformer
    {
    }
}

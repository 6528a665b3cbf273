/*
 * Property-grid support for Deformer values: the expandable base converter lets a grid open a
 * Deformer's own properties, and a request for a string turns a Deformer into its ToString text.
 * CanConvertTo reports true for the Deformer type itself, and every other request goes to the base
 * converter.
 */
using System;
using MyGeometry;
namespace MyGeometry
{
    public class DeformerConverter : System.ComponentModel.ExpandableObjectConverter
    {
        public override bool CanConvertTo(System.ComponentModel.ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(Deformer))
                return true;
            return base.CanConvertTo(context, destinationType);
        }
        public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context,
            System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Deformer)
            {
                Deformer p = (Deformer)value;
                return p.ToString();
            }
            else
                return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}

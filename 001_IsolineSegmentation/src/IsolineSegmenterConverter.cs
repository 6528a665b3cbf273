/*
 * Tells the WinForms property grid how to show IsolineSegmenter.Options: as a fixed summary
 * string, with an expandable list of Options properties, each placed under one of the shared
 * categories. It converts only to string and never parses text back.
 */
using System;
using System.Globalization;
using System.ComponentModel;


namespace IsolineSegmentation
{
	public class IsolineSegmenterConverter : TypeConverter
	{
        /// <summary>
        /// Shared category attributes that GetProperties passes to CreateProperty; the grid groups
        /// properties under these names.
        /// </summary>
        public static string Any = "Any";
        public static CategoryAttribute Algorithm = new CategoryAttribute("Algorithm");
        public static CategoryAttribute SegmentationOrSkeleton = new CategoryAttribute("Segmentation & Skeleton");
        public static CategoryAttribute IntrinsicSymmetryDetection = new CategoryAttribute("Intrinsic Symmetry Detection");
        public static CategoryAttribute SurfaceRepresentation = new CategoryAttribute("Surface Representation");
        public static CategoryAttribute SegmentationField = new CategoryAttribute("Segmentation Field");
        public static CategoryAttribute Display = new CategoryAttribute("Display");
        public static CategoryAttribute Others = new CategoryAttribute("Others...");

		/// <summary>
        /// Return true if we can convert to the destination type.
		/// </summary>
		public override bool CanConvertTo(ITypeDescriptorContext context,
			  Type destType)
		{
			// String is the only target offered, and the grid uses it for the collapsed summary
			// line.
			return destType == typeof(string);
		}

		/// <summary>
		/// Convert to the destination type.
		/// </summary>
		public override object ConvertTo(ITypeDescriptorContext context,
			CultureInfo culture, object value, Type destType)
		{
            // Every Options instance gets the same fixed text, whatever its settings are.
            if (destType == typeof(string) && value is IsolineSegmenter.Options)
            {
                IsolineSegmenter.Options option= (IsolineSegmenter.Options)value;
                string sink = "SurfaceTessellation";
                return sink;
            }
			// Also returned when destType is not string.
			return "No properties";
		}

		/// <summary>
        /// Return true if we can convert from the source type.
		/// </summary>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
		{
			// With false here, the summary text cannot be parsed back into an Options value.
			return false;
		}

		/// <summary>
		/// Convert from the source type.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, 
								CultureInfo culture, object value)
		{
			
			// Casts value to string, so a null or non-string value throws; in every other case the
			// method returns null.
			string[] split = ((string)value).Split(new char[]{','});
			
			return null;
		}

		public override PropertyDescriptorCollection GetProperties(
		ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
            PropertyDescriptor[] properties;

            // Each name must match a public Options property of the stated type, because
            // CreateProperty binds to it by reflection. The attribute sets the category the grid
            // shows the property under. Options properties that are missing from this array do not
            // appear when the node is expanded.
            properties =new PropertyDescriptor[]{

                // algorithm selection
                TypeDescriptor.CreateProperty(typeof(IsolineSegmenter.Options), "Algo", typeof(IsolineSegmenter.Algorithm), Algorithm),
                
                // field construction
                TypeDescriptor.CreateProperty(typeof(IsolineSegmenter.Options), "MatrixLType", typeof(IsolineSegmenter.LaplacianMatrixType), SegmentationField),
                TypeDescriptor.CreateProperty(typeof(IsolineSegmenter.Options), "NumOfIsolines", typeof(int), SegmentationField),
                TypeDescriptor.CreateProperty(typeof(IsolineSegmenter.Options), "BoundaryConstraintWeight", typeof(double), SegmentationField),
                TypeDescriptor.CreateProperty(typeof(IsolineSegmenter.Options), "PositionalWeight", typeof(double), SegmentationField),

                // segmentation and skeleton extraction
                TypeDescriptor.CreateProperty(typeof(IsolineSegmenter.Options), "StabilityThreshold", typeof(double), SegmentationOrSkeleton),

                // intrinsic symmetry detection
                TypeDescriptor.CreateProperty(typeof(IsolineSegmenter.Options), "SampleSize", typeof(int), IntrinsicSymmetryDetection),
                TypeDescriptor.CreateProperty(typeof(IsolineSegmenter.Options), "NumofSamplePoints", typeof(int), IntrinsicSymmetryDetection),
                TypeDescriptor.CreateProperty(typeof(IsolineSegmenter.Options), "Threshold_Similarity", typeof(double), IntrinsicSymmetryDetection),
                TypeDescriptor.CreateProperty(typeof(IsolineSegmenter.Options), "Threshold_GeodistRatio", typeof(double), IntrinsicSymmetryDetection),
                TypeDescriptor.CreateProperty(typeof(IsolineSegmenter.Options), "Threshold_Symmetry", typeof(double), IntrinsicSymmetryDetection),
                TypeDescriptor.CreateProperty(typeof(IsolineSegmenter.Options), "Threshold_SupportingDistance", typeof(double), IntrinsicSymmetryDetection),
                TypeDescriptor.CreateProperty(typeof(IsolineSegmenter.Options), "SymmetryWeight", typeof(double), IntrinsicSymmetryDetection),
                TypeDescriptor.CreateProperty(typeof(IsolineSegmenter.Options), "TopK", typeof(int), IntrinsicSymmetryDetection),
                TypeDescriptor.CreateProperty(typeof(IsolineSegmenter.Options), "UsingSupporitingVoting", typeof(bool), IntrinsicSymmetryDetection),
                TypeDescriptor.CreateProperty(typeof(IsolineSegmenter.Options), "GeodesicSubdivisionLevel", typeof(int), IntrinsicSymmetryDetection)
            };
            return new PropertyDescriptorCollection(properties);
		}

		/// <summary>
		/// 参数控制属性是否可编辑和是否继续再向下遍历
		/// Control whether the property will be expanded or not.
		/// </summary>
		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			// Returning true lets the grid expand Options into the properties that GetProperties
			// returns.
			return true;
		}
		
	}
}

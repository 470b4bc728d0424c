using System;


/// <summary>
/// Allowed once per target and not passed to derived types.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
[Metadata]
internal sealed class CategoryAttribute : Attribute {
   /// <summary>
   /// Carried as a single byte, so categories range from 0 to 255.
   /// </summary>
   public readonly byte Category;

   /// <summary>
   /// Initializes a new instance of the <see cref="CategoryAttribute"/> class.
   /// </summary>
   public CategoryAttribute(byte category) {
      Category = category;
   }
}

/// <summary>
/// Marks the attribute types above as the program's own metadata; it carries no data.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
internal sealed class MetadataAttribute : Attribute
{
}
